/*
 * Elmish update steps for the Gantt export dialog and the network view; each takes the current
 * dataset and returns the next model with a command list. Opening the export copies the selected
 * timeline event's date, period and progress flag into the export view model and shows the modal.
 * Starting it checks for files to overwrite, may ask the user, then runs the export on the thread
 * pool, reporting percentages through Progress<int> and turning the finished task into a
 * completion or error message. Other steps swap network view settings or repartition the timeline
 * and reselect the matching node.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System.Threading.Tasks;
using System.Threading;

namespace Da
{
    public static partial class Program
    {
        internal sealed partial class ko : global::Microsoft.FSharp.Core.FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>>>
        {
            /// <summary>
            /// The model the update copies. In the result only modalDisplay differs from it.
            /// </summary>
            public Program.Model model;

            /// <summary>
            /// Holds the model captured when the update is built, so Invoke can copy it once the
            /// dataset is known.
            /// </summary>
            internal ko(Program.Model model)
            {
                this.model = model;
            }

            /// <summary>
            /// Fills the export view model from the timeline's current event, then shows the export
            /// modal. The export view model is changed through its setters, so the returned model
            /// sees the new values through the same dataset object it passes on unchanged.
            /// </summary>
            public override global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>> Invoke(Annotations.DatasetModel<Gantt.GanttViewState> dataset)
            {
                // This reads the current event of the dataset's timeline. PeriodIdx indexes the period
                // and EventNodeIdx indexes the node within that period.
                TimelineEventPtr selected = dataset.timelineState.currentEvent;
                // Every value computed below is written into this export view model before the
                // modal is shown.
                Gantt.ExportVM export = dataset.ganttViewState.exportVM;
                // Instant is taken as minutes from the base time baseDate. For example, an Instant of 2880 gives
                // baseDate plus two days.
                DateTime nodeDate = dataset.schedule.baseDate.AddMinutes((double)selected.Instant);
                // With this pattern the day has two digits, the month is the abbreviated name from
                // the current culture, and the year has two digits.
                export.SelectedNodeDataDate = nodeDate.ToString("dd-MMM-yy");
                // Timeline event nodes grouped by period. The current event's two indexes address
                // this structure as period first, then node.
                UtilFs.Collections.TypedIndexArray<PeriodTimelineEventNodes> periods = dataset.partitioned.timeline.timelineEventNodesByPeriod;
                // Both indexes are used with no bounds check here, so they must be valid for the
                // current partitioned timeline or the array access throws.
                UtilFs.Collections.TypedIndexArray<TimelineNode> periodNodes = periods.rawArrayUnsafe[selected.PeriodIdx].Events;
                // Only the node's type is needed: it decides the progress flag below.
                TimelineNodeType nodeType = periodNodes.rawArrayUnsafe[selected.EventNodeIdx].NodeType;
                // Set by each branch of the switch before it is stored on the export view model.
                bool fromProgress;
                // Tag 2 counts as from progress outright. Tag 4, the EngineEvent case, depends on
                // a simulation event. Every other node type counts as not from progress.
                switch (nodeType.Tag)
                {
                    // No further data is read for this node type.
                    case 2:
                        fromProgress = true;
                        break;
                    // An engine event node is resolved to its first simulation event, and that
                    // event's detail decides the flag.
                    case 4:
                        {
                            // The cast matches the tag tested just above, so it cannot fail here.
                            EngineEventProps props = ((TimelineNodeType.EngineEvent)nodeType).item;
                            // Simulations are stored per period in the same order as the timeline
                            // periods.
                            UtilFs.Collections.TypedIndexArray<Simulation.DiffSimulation> simulations = dataset.partitioned.simulated.simulations;
                            // The simulation events are looked up by the same period index PeriodIdx
                            // that was used for the timeline nodes above.
                            UtilFs.Collections.TypedIndexArray<Simulation.SimulationEvent> events = simulations.rawArrayUnsafe[selected.PeriodIdx].streamedIrregularActuals;
                            // Event_idx_start picks the first simulation event the engine event
                            // node covers. Only that one event is inspected, not the rest of the
                            // node's range.
                            Simulation.SimulationEventDetail detail = events.rawArrayUnsafe[props.partition.Event_idx_start].detail;
                            // True only when the detail is ForwardPassModeChangedTo (tag 5) and
                            // the mode it carries has tag 1. The && stops the cast from running on
                            // any other detail, where it would throw.
                            fromProgress = detail.Tag == 5 && ((Simulation.SimulationEventDetail.ForwardPassModeChangedTo)detail).item.Tag == 1;
                            break;
                        }
                    // Covers every node type not matched above, including all tags other than 2
                    // and 4.
                    default:
                        fromProgress = false;
                        break;
                }
                // Set from the same event as the date, so the two always describe one node.
                export.IsSelectedNodeFromProgress = fromProgress;
                // PeriodIdx is zero-based, and the period number shown is one-based. For example, PeriodIdx 0
                // is shown as period 1.
                dataset.ganttViewState.exportVM.SelectedNodePeriodNumber = (selected.PeriodIdx + 1);
                // Copies each model field unchanged except modalDisplay, which becomes
                // GanttExport. The command list is empty, so this update dispatches nothing
                // further.
                return new global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>>(new Program.Model(model.windowTitle, model.paneStates, model.ganttColumns, Program.ModalDisplay.GanttExport, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>.Empty);
            }
        }
        /// <summary>
        /// Starts the export once the user allows any overwrite. The export runs on the thread
        /// pool, and its result comes back as a message through an async Elmish command.
        /// </summary>
        [Serializable]
        internal sealed class kp : global::Microsoft.FSharp.Core.FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>>>
        {
            /// <summary>
            /// Passed through to the background runner together with the model.
            /// </summary>
            public Types.ApplicationContext appCtx;
            /// <summary>
            /// Returned unchanged by both paths; only the export view model and the dispatched
            /// command show the export started.
            /// </summary>
            public Program.Model model;

            /// <summary>
            /// Captures what the update needs before the dataset is supplied to Invoke.
            /// </summary>
            internal kp(Types.ApplicationContext appCtx, Program.Model model)
            {
                this.appCtx = appCtx;
                this.model = model;
            }

            /// <summary>
            /// Returns the unchanged model with either an async command that ends in a completion
            /// or error message, or no command when the export does not start.
            /// </summary>
            public override global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>> Invoke(Annotations.DatasetModel<Gantt.GanttViewState> dataset)
            {
                // Set on every path below; only true lets the export start.
                bool proceed;
                // ValueNone means the scan of the export directory failed; ValueSome carries the
                // number of files that would be overwritten.
                global::Microsoft.FSharp.Core.FSharpValueOption<int> overwriteCount;
                // Counts existing files for the current event and export settings before anything
                // is written.
                overwriteCount = Gantt.getNumberOfExportFilesToOverwrite(dataset.partitioned, dataset.timelineState.currentEvent, dataset.ganttViewState.exportVM);
                // Tag 0 is ValueNone. The scan failed, so no count exists to show the user.
                if (overwriteCount.Tag == 0)
                {
                    // The failure is recorded as a completed result carrying
                    // DirectoryOverwriteScanFailed, so the export view model reports it even
                    // though no export ran.
                    dataset.ganttViewState.exportVM.SetResult(Types.Cancellable<global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError>>.NewComplete(global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError>.NewValueSome(Gantt.ExportError.DirectoryOverwriteScanFailed)));
                    proceed = false;
                }
                else
                {
                    int count;
                    count = overwriteCount.Item;
                    // A count of zero needs no confirmation. Any positive count asks the user
                    // first.
                    if (count > 0)
                    {
                        global::System.Windows.MessageBoxResult answer;
                        // The message box is modal and blocks this update until the user answers.
                        // The %P() hole is filled with count, so a count of 3 reads as three files
                        // that will be overwritten.
                        answer = global::System.Windows.MessageBox.Show(global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<string>(new global::Microsoft.FSharp.Core.PrintfFormat<string, global::Microsoft.FSharp.Core.Unit, string, string, int>("That directory contains %P() file(s) that will be overwritten by this export. Proceed?", new object[] { count }, null)), "Warning", global::System.Windows.MessageBoxButton.OKCancel, global::System.Windows.MessageBoxImage.Warning);
                        // Only OK proceeds. Cancel, or closing the box, stops the export with the
                        // model unchanged.
                        proceed = answer == global::System.Windows.MessageBoxResult.OK;
                    }
                    else
                    {
                        // Nothing would be overwritten, so the export starts without asking.
                        proceed = true;
                    }
                }
                // Reached with proceed false after a scan failure or a refusal; those cases fall
                // through to the empty command below.
                if (proceed)
                {
                    // Called before the task starts, so the view model is in its running state
                    // before the first progress report arrives.
                    dataset.ganttViewState.exportVM.StartExport();
                    global::System.IProgress<int> progress;
                    // Progress<T> captures the synchronization context current at construction and
                    // posts each report there, so when this runs on the UI thread kq sets
                    // PercentComplete on that thread.
                    progress = new global::System.Progress<int>(new kq(dataset).Invoke);
                    global::System.Threading.Tasks.Task<Types.Cancellable<global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError>>> exportTask;
                    // Task.Run starts the export right away on the thread pool. It is already
                    // running before the command below is returned or executed.
                    exportTask = global::System.Threading.Tasks.Task.Run<Types.Cancellable<global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError>>>(new kr(appCtx, model, dataset, progress).Invoke);
                    // ku turns the task's result into OnGanttExportComplete, and kv turns any
                    // exception into ErrorOccurred. The model itself is returned unchanged.
                    return new global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>>(model, global::Elmish.Cmd.OfAsync.either<global::Microsoft.FSharp.Core.Unit, Types.Cancellable<global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError>>, Program.Msg>(new kt(exportTask), null, ku.Instance, kv.Instance));
                }
                // The export did not start, so the model stays as it is and no command is issued.
                return new global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>>(model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>.Empty);
            }
        }
        /// <summary>
        /// Receives progress percentages posted by Progress&lt;int&gt; and writes them to the
        /// export view model.
        /// </summary>
        [Serializable]
        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
        [global::System.Runtime.CompilerServices.SpecialName]
        [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class kq
        {
            /// <summary>
            /// Read on every report, so each write reaches the export view model of this dataset.
            /// </summary>
            public Annotations.DatasetModel<Gantt.GanttViewState> dataset;

            public kq(Annotations.DatasetModel<Gantt.GanttViewState> dataset)
            {
                this.dataset = dataset;
            }

            /// <summary>
            /// Stores the reported value as is; no range check or clamping is done here.
            /// </summary>
            internal void Invoke(int percent)
            {
                dataset.ganttViewState.exportVM.PercentComplete = percent;
            }
        }
        [Serializable]
        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
        [global::System.Runtime.CompilerServices.SpecialName]
        [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed partial class kr
        {
            /// <summary>
            /// Kept with the other captured values for the background export; Invoke does not read
            /// it.
            /// </summary>
            public Types.ApplicationContext appCtx;
            /// <summary>
            /// Supplies the cancellation object whose session the export uses.
            /// </summary>
            public Program.Model model;
            /// <summary>
            /// The dataset whose partitioning, current event, cache and export settings are read
            /// when the task runs.
            /// </summary>
            public Annotations.DatasetModel<Gantt.GanttViewState> dataset;
            /// <summary>
            /// The Progress&lt;int&gt; built by kp; reports sent to it come back through kq.
            /// </summary>
            public global::System.IProgress<int> progress;

            /// <summary>
            /// Captures everything the thread-pool task needs, since it gets no arguments of its
            /// own.
            /// </summary>
            public kr(Types.ApplicationContext appCtx, Program.Model model, Annotations.DatasetModel<Gantt.GanttViewState> dataset, global::System.IProgress<int> progress)
            {
                this.appCtx = appCtx;
                this.model = model;
                this.dataset = dataset;
                this.progress = progress;
            }

            /// <summary>
            /// Runs on the thread pool through Task.Run. It reads the dataset's fields and starts
            /// the cancellation session at that moment, not when the update ran.
            /// </summary>
            internal Types.Cancellable<global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError>> Invoke()
            {
                // The export runs in a session of its own, so CancelGanttExport can cancel it.
                return Gantt.exportSchedules(new ks(progress), dataset.partitioned, dataset.timelineState.currentEvent, dataset.cache, dataset.ganttViewState.exportVM, model.cancellation.StartSession());
            }
        }
        /// <summary>
        /// Adapts IProgress&lt;int&gt; to the F# function the export takes, so the export can
        /// report percentages without knowing about Progress&lt;T&gt;.
        /// </summary>
        [Serializable]
        internal sealed class ks : global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>
        {
            /// <summary>
            /// The Progress&lt;int&gt; whose Report posts values on to kq.
            /// </summary>
            public global::System.IProgress<int> progress;

            internal ks(global::System.IProgress<int> progress)
            {
                this.progress = progress;
            }

            /// <summary>
            /// Forwards each percentage unchanged. The null return is the F# unit value.
            /// </summary>
            public override global::Microsoft.FSharp.Core.Unit Invoke(int percent)
            {
                progress.Report(percent);
                return null;
            }
        }
        /// <summary>
        /// Wraps the already-running export task as the async the Elmish command asks for.
        /// </summary>
        [Serializable]
        internal sealed class kt : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<Types.Cancellable<global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError>>>>
        {
            /// <summary>
            /// Started by Task.Run in kp before this wrapper is built.
            /// </summary>
            public global::System.Threading.Tasks.Task<Types.Cancellable<global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError>>> task;

            internal kt(global::System.Threading.Tasks.Task<Types.Cancellable<global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError>>> task)
            {
                this.task = task;
            }

            /// <summary>
            /// Ignores its unit argument. Each call returns an async over the same task, so calling
            /// it again does not run the export a second time.
            /// </summary>
            public override global::Microsoft.FSharp.Control.FSharpAsync<Types.Cancellable<global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError>>> Invoke(global::Microsoft.FSharp.Core.Unit x)
            {
                // The task is not started here. It is already running, and awaitTask only exposes it to
                // the async command.
                return Program.awaitTask(task);
            }
        }
        /// <summary>
        /// Maps a finished export result, whether canceled or complete, to the completion message.
        /// </summary>
        [Serializable]
        internal sealed class ku : global::Microsoft.FSharp.Core.FSharpFunc<Types.Cancellable<global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError>>, Program.Msg>
        {
            internal ku()
            {
            }

            /// <summary>
            /// The result is passed on whole; kw works out its case later.
            /// </summary>
            public override Program.Msg Invoke(Types.Cancellable<global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError>> Item)
            {
                return Program.Msg.NewOnGanttExportComplete(Item);
            }

            /// <summary>
            /// Shared instance; the class keeps no state, so one object serves every command.
            /// </summary>
            internal static readonly ku Instance = new ku();
        }
        /// <summary>
        /// Maps an exception from the export task to the general error message.
        /// </summary>
        [Serializable]
        internal sealed class kv : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, Program.Msg>
        {
            internal kv()
            {
            }

            /// <summary>
            /// The exception is passed on as is.
            /// </summary>
            public override Program.Msg Invoke(global::System.Exception Item)
            {
                return Program.Msg.NewErrorOccurred(Item);
            }

            /// <summary>
            /// Shared instance; the class keeps no state.
            /// </summary>
            internal static readonly kv Instance = new kv();
        }
        /// <summary>
        /// Handles a finished export: stops the export view model's running state and, after a
        /// successful export, may open the export folder.
        /// </summary>
        [Serializable]
        internal sealed class kw : global::Microsoft.FSharp.Core.FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>>>
        {
            /// <summary>
            /// Returned unchanged, so the export modal stays shown after completion.
            /// </summary>
            public Program.Model model;
            /// <summary>
            /// The result delivered by ku for this export.
            /// </summary>
            public Types.Cancellable<global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError>> result;

            internal kw(Program.Model model, Types.Cancellable<global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError>> result)
            {
                this.model = model;
                this.result = result;
            }

            /// <summary>
            /// Returns the unchanged model with no command. Its effects are the view model update
            /// and perhaps a started process.
            /// </summary>
            public override global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>> Invoke(Annotations.DatasetModel<Gantt.GanttViewState> dataset)
            {
                // Called before the result is examined, so the view model leaves its running state
                // whatever the outcome.
                dataset.ganttViewState.exportVM.StopExport(result);
                // A canceled export skips the auto-open step entirely.
                if (!(result is Types.Cancellable<global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError>>._Canceled))
                {
                    Types.Cancellable<global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError>>.Complete complete;
                    // The code treats every result that is not _Canceled as Complete.
                    complete = (Types.Cancellable<global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError>>.Complete)result;
                    global::Microsoft.FSharp.Core.FSharpValueOption<Gantt.ExportError> error;
                    error = complete.item;
                    // Tag 0 is ValueNone, meaning the export reported no error. Any error value
                    // skips the auto-open.
                    if (error.Tag == 0)
                    {
                        // Opening the folder is optional and depends on a setting held in the
                        // export view model.
                        if (dataset.ganttViewState.exportVM.AutoOpen)
                        {
                            // Any exception from starting the process is caught and ignored, so
                            // failing to open the folder does not change the completion result.
                            try
                            {
                                string arguments;
                                // The directory is wrapped in double quotes so that a path
                                // containing spaces reaches the process as one argument.
                                arguments = "\"" + dataset.ganttViewState.exportVM.ExportDirectory + "\"";
                                global::System.Diagnostics.ProcessStartInfo startInfo;
                                startInfo = new global::System.Diagnostics.ProcessStartInfo("explorer.exe", arguments);
                                // The start goes through the shell rather than creating the
                                // process directly.
                                startInfo.UseShellExecute = true;
                                global::System.Diagnostics.Process process;
                                process = global::System.Diagnostics.Process.Start(startInfo);
                                // Process.Start can return null when no new process is started.
                                // Dispose only releases the handle, and the started process keeps
                                // running.
                                if (process != null)
                                {
                                    process.Dispose();
                                }
                            }
                            catch (global::System.Exception)
                            {
                            }
                        }
                    }
                }
                // No model field changes here, and no command is issued.
                return new global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>>(model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>.Empty);
            }
        }
        /// <summary>
        /// Closes the export modal and clears the export view model's result.
        /// </summary>
        [Serializable]
        internal sealed class kx : global::Microsoft.FSharp.Core.FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>>>
        {
            /// <summary>
            /// Copied into the result with modalDisplay replaced.
            /// </summary>
            public Program.Model model;

            internal kx(Program.Model model)
            {
                this.model = model;
            }

            /// <summary>
            /// Clears the stored result first, so a later opening of the modal starts with no
            /// result.
            /// </summary>
            public override global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>> Invoke(Annotations.DatasetModel<Gantt.GanttViewState> dataset)
            {
                // Called before the model is rebuilt, on the export view model the model still
                // refers to.
                dataset.ganttViewState.exportVM.ClearResult();
                // All fields are copied except modalDisplay, which becomes NoModal. There is no
                // command.
                return new global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>>(new Program.Model(model.windowTitle, model.paneStates, model.ganttColumns, Program.ModalDisplay.NoModal, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>.Empty);
            }
        }
        [Serializable]
        internal sealed partial class ky : global::Microsoft.FSharp.Core.FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>>>
        {
            /// <summary>
            /// Source of the returned model, passed to withNetwork.
            /// </summary>
            public Program.Model model;
            /// <summary>
            /// The labels mode to put into the network view state.
            /// </summary>
            public global::Da.Shared.LabelsMode mode;

            /// <summary>
            /// Captures the new labels mode until the dataset is supplied.
            /// </summary>
            internal ky(Program.Model model, global::Da.Shared.LabelsMode mode)
            {
                this.model = model;
                this.mode = mode;
            }

            /// <summary>
            /// Builds a network view state that differs only in its labels mode and passes it to
            /// withNetwork.
            /// </summary>
            public override global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>> Invoke(Annotations.DatasetModel<Gantt.GanttViewState> dataset)
            {
                // Only the labels mode changes; the network is labelled anew when it is drawn.
                Annotations.NetworkViewState network = new Annotations.NetworkViewState(dataset.networkViewState.isLegendPaneExpanded, dataset.networkViewState.colorMode, this.mode, dataset.networkViewState.annotationState, dataset.networkViewState.controller, dataset.networkViewState.chainLabels, dataset.networkViewState.chainFullLabels);
                // withNetwork keeps the current modal display and returns no command.
                return withNetwork(model, dataset, network);
            }
        }
        /// <summary>
        /// Sets whether the network legend pane is expanded.
        /// </summary>
        [Serializable]
        internal sealed class kz : global::Microsoft.FSharp.Core.FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>>>
        {
            /// <summary>
            /// Source of the returned model.
            /// </summary>
            public Program.Model model;
            /// <summary>
            /// Stored as the first field of the new network view state.
            /// </summary>
            public bool isExpanded;

            /// <summary>
            /// Captures the expanded flag until the dataset is supplied.
            /// </summary>
            internal kz(Program.Model model, bool isExpanded)
            {
                this.model = model;
                this.isExpanded = isExpanded;
            }

            /// <summary>
            /// Replaces only the legend pane flag; the other six network fields carry over.
            /// </summary>
            public override global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>> Invoke(Annotations.DatasetModel<Gantt.GanttViewState> dataset)
            {
                Annotations.NetworkViewState network;
                // The labels and colours modes, annotation state, controller and chain labels are
                // the same references as before.
                network = new Annotations.NetworkViewState(this.isExpanded, dataset.networkViewState.colorMode, dataset.networkViewState.labelsMode, dataset.networkViewState.annotationState, dataset.networkViewState.controller, dataset.networkViewState.chainLabels, dataset.networkViewState.chainFullLabels);
                // Builds the dataset and model by hand, replacing just the network view state and
                // keeping modalDisplay. No command is issued.
                return new global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>>(new Program.Model(model.windowTitle, model.paneStates, model.ganttColumns, model.modalDisplay, global::Microsoft.FSharp.Core.FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>>.NewValueSome(new Annotations.DatasetModel<Gantt.GanttViewState>(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, dataset.timelineState, dataset.cache, dataset.activityHistograms, dataset.reportData, dataset.arrowsAnalysis, network, dataset.ganttViewState, dataset.elementViews, dataset.activityFind)), model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>.Empty);
            }
        }
        [Serializable]
        internal sealed partial class la : global::Microsoft.FSharp.Core.FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>>>
        {
            /// <summary>
            /// Source of the returned model, passed to withNetwork.
            /// </summary>
            public Program.Model model;
            /// <summary>
            /// The colours mode to put into the network view state.
            /// </summary>
            public global::Da.Shared.ColorsMode mode;

            /// <summary>
            /// Captures the new colours mode until the dataset is supplied.
            /// </summary>
            internal la(Program.Model model, global::Da.Shared.ColorsMode mode)
            {
                this.model = model;
                this.mode = mode;
            }

            /// <summary>
            /// Builds a network view state that differs only in its colours mode and passes it to
            /// withNetwork.
            /// </summary>
            public override global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>> Invoke(Annotations.DatasetModel<Gantt.GanttViewState> dataset)
            {
                // Only the colours mode changes; the network is coloured anew when it is drawn.
                Annotations.NetworkViewState network = new Annotations.NetworkViewState(dataset.networkViewState.isLegendPaneExpanded, this.mode, dataset.networkViewState.labelsMode, dataset.networkViewState.annotationState, dataset.networkViewState.controller, dataset.networkViewState.chainLabels, dataset.networkViewState.chainFullLabels);
                // Keeps the current modal display and returns no command.
                return withNetwork(model, dataset, network);
            }
        }
        /// <summary>
        /// Repartitions the timeline under a new scheme, rebuilds the timeline list, resets the
        /// annotation paging, and selects the node that matches the old selection.
        /// </summary>
        [Serializable]
        internal sealed class lb : global::Microsoft.FSharp.Core.FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>>>
        {
            /// <summary>
            /// Source of the returned model; its timelineController is also changed in place.
            /// </summary>
            public Program.Model model;
            /// <summary>
            /// The partition scheme to apply.
            /// </summary>
            public global::Da.Shared.TimelinePartitionScheme scheme;

            /// <summary>
            /// Captures the scheme until the dataset is supplied.
            /// </summary>
            internal lb(Program.Model model, global::Da.Shared.TimelinePartitionScheme scheme)
            {
                this.model = model;
                this.scheme = scheme;
            }

            /// <summary>
            /// Returns the model with the new dataset and a command that selects the matching
            /// timeline node at once.
            /// </summary>
            public override global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>> Invoke(Annotations.DatasetModel<Gantt.GanttViewState> dataset)
            {
                // The new partitioning; it replaces dataset.partitioned in the new dataset.
                global::Da.Arrows.Core.PartitionedDataset partitioned;
                // The scheme is applied to the simulation in dataset.partitioned.simulated, so earlier
                // partitioning choices are not carried into the new result. The list box model.timelineController
                // is passed in as well.
                partitioned = DelayCalculation.partitionDataset(global::System.Threading.CancellationToken.None, model.timelineController, this.scheme, dataset.partitioned.simulated);
                UtilFs.Collections.TypedIndexArray<TimelineNode> periodRoots;
                // One root node per period of the new timeline.
                periodRoots = partitioned.timeline.periodRoots;
                TimelineNode firstRoot;
                // Index 0 is taken with no length check, so the new timeline needs at least one
                // period root.
                firstRoot = periodRoots.rawArrayUnsafe[0];
                TimelineEventPtr startEvent;
                // The current event moves to the start instant of the first period's root node.
                startEvent = TimelineModule.convertToEventPtr(new TimelineNodePtr(partitioned.timeline, firstRoot.Id, TimelineModule.getStartInstant(firstRoot)));
                Annotations.TimelineState oldTimeline = dataset.timelineState;
                Annotations.TimelineState timeline;
                // The optional node pointer is reset to ValueNone and startEvent fills the event
                // slot. The other four fields come from the old timeline state.
                timeline = new Annotations.TimelineState(global::Microsoft.FSharp.Core.FSharpValueOption<TimelineNodePtr>.ValueNone, startEvent, oldTimeline.renderedInstant, oldTimeline.renderedTargetFinish, oldTimeline.revisionSortKeys, oldTimeline.selectedNodeDetails);
                Annotations.NetworkViewState oldNetwork = dataset.networkViewState;
                Annotations.AnnotationState annotations;
                annotations = dataset.networkViewState.annotationState;
                Annotations.NetworkViewState network;
                // The annotation state gets a fresh Guid, so it no longer compares equal to the
                // previous one. All its other fields, including the pageIndexByNode collection, are carried
                // over as the same references.
                network = new Annotations.NetworkViewState(oldNetwork.isLegendPaneExpanded, oldNetwork.colorMode, oldNetwork.labelsMode, new Annotations.AnnotationState(annotations.showDelayAnnotations, global::System.Guid.NewGuid(), annotations.pages, annotations.pageIndex, annotations.pageIndexByNode), oldNetwork.controller, oldNetwork.chainLabels, oldNetwork.chainFullLabels);
                Annotations.DatasetModel<Gantt.GanttViewState> newDataset;
                // Only partitioned, the timeline state and the network view state differ from the
                // old dataset.
                newDataset = new Annotations.DatasetModel<Gantt.GanttViewState>(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, partitioned, timeline, dataset.cache, dataset.activityHistograms, dataset.reportData, dataset.arrowsAnalysis, network, dataset.ganttViewState, dataset.elementViews, dataset.activityFind);
                // pageIndexByNode is cleared through the old dataset. The new AnnotationState holds that same
                // collection object, so the new dataset also sees it empty.
                dataset.networkViewState.annotationState.pageIndexByNode.Clear();
                // Collapse state of the old timeline, used to keep the same nodes collapsed in the
                // rebuilt list.
                CollapsedNodeKeys<global::System.Collections.Generic.HashSet<int>, global::System.Collections.Generic.HashSet<global::System.ValueTuple<int, Simulation.IrregularActualsPhase>>, global::System.Collections.Generic.HashSet<global::System.ValueTuple<int, Simulation.IrregularActualsPhase, bool>>, global::System.Collections.Generic.HashSet<int>, global::System.Collections.Generic.HashSet<global::System.ValueTuple<int, SyntheticEventKind>>, global::System.Collections.Generic.HashSet<int>> collapsed;
                // Read from dataset.partitioned, the old partitioning, not from the new one.
                collapsed = TimelineModule.getCollapsedNodes(dataset.partitioned.timeline);
                // The selection offset has to be stored before Clear. Otherwise the
                // UseStoredOffset mode built in lc would have no offset to restore.
                model.timelineController.StoreCurrentSelectionOffset();
                // Empties the list box before the new timeline's nodes are added, so no rows from
                // the old timeline remain.
                model.timelineController.Clear();
                // Refills the list from the new timeline. Nodes in the old collapse sets are added
                // collapsed, ordered with the old revision sort keys.
                TimelineModule.addToListBox(model.timelineController, TimelineModule.IsCollapsedChoice.NewNodesInSetsAreCollapsed(collapsed), timeline.revisionSortKeys, partitioned.timeline);
                // Finds the node in the new timeline that matches the old selection. If there is
                // none, the selection is ValueNone and lc is not called.
                FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>> selection = ValueOption.Map<TimelineNodePtr, ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>>(lc.Instance, Program.getCorrespondingNodeInNewTimeline<Gantt.GanttViewState>(dataset, partitioned));
                // OfFunc.result dispatches SelectTimelineNode right after this update, so the list
                // selection follows the new timeline.
                return new global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>>(new Program.Model(model.windowTitle, model.paneStates, model.ganttColumns, model.modalDisplay, global::Microsoft.FSharp.Core.FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>>.NewValueSome(newDataset), model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), global::Elmish.Cmd.OfFunc.result<Program.Msg>(Program.Msg.NewSelectTimelineNode(selection)));
            }
        }
        /// <summary>
        /// Converts a node pointer into the selection tuple that SelectTimelineNode carries.
        /// </summary>
        [Serializable]
        internal sealed class lc : global::Microsoft.FSharp.Core.FSharpFunc<TimelineNodePtr, ValueTuple<global::Microsoft.FSharp.Core.FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>>
        {
            internal lc()
            {
            }

            public override ValueTuple<global::Microsoft.FSharp.Core.FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode> Invoke(TimelineNodePtr nodePtr)
            {
                // The selection uses VisitedInstant as the node index, false for the flag, and NodeId, with
                // offset mode UseStoredOffset.
                return new ValueTuple<global::Microsoft.FSharp.Core.FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>(global::Microsoft.FSharp.Core.FSharpValueOption<int>.NewValueSome(nodePtr.VisitedInstant), false, nodePtr.NodeId, Controls.SuperListBoxSelectionOffsetMode.UseStoredOffset);
            }

            /// <summary>
            /// Shared instance; the class keeps no state.
            /// </summary>
            internal static readonly lc Instance = new lc();
        }
        [Serializable]
        internal sealed partial class ld : global::Microsoft.FSharp.Core.FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>>>
        {
            /// <summary>
            /// Passed through unchanged to ShowAnnotationsUpdate.
            /// </summary>
            public Types.ApplicationContext appCtx;
            /// <summary>
            /// Passed through unchanged to ShowAnnotationsUpdate.
            /// </summary>
            public Program.Model model;
            /// <summary>
            /// Whether annotations are to be shown; passed through unchanged.
            /// </summary>
            public bool show;

            /// <summary>
            /// Captures the values ShowAnnotationsUpdate needs until the dataset is supplied.
            /// </summary>
            internal ld(Types.ApplicationContext appCtx, Program.Model model, bool show)
            {
                this.appCtx = appCtx;
                this.model = model;
                this.show = show;
            }

            /// <summary>
            /// Fits the annotation update into the same dataset-to-model shape as the other steps
            /// in this file.
            /// </summary>
            public override global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>> Invoke(Annotations.DatasetModel<Gantt.GanttViewState> dataset)
            {
                // A new ShowAnnotationsUpdate is built for each call, and its result is returned
                // as is.
                return new ShowAnnotationsUpdate(appCtx, model, show).Invoke(dataset);
            }
        }

        /// <summary>The model with the dataset's network view state replaced, and no command.</summary>
        static global::System.Tuple<Program.Model, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>> withNetwork(Program.Model model, Annotations.DatasetModel<Gantt.GanttViewState> dataset, Annotations.NetworkViewState network) =>
            new(WithDataset(model, model.modalDisplay, new Annotations.DatasetModel<Gantt.GanttViewState>(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, dataset.timelineState, dataset.cache, dataset.activityHistograms, dataset.reportData, dataset.arrowsAnalysis, network, dataset.ganttViewState, dataset.elementViews, dataset.activityFind)),
                global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<Program.Msg, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>>.Empty);

        /// <summary>A running task as an async the Elmish commands can await.</summary>
        internal static global::Microsoft.FSharp.Control.FSharpAsync<T> awaitTask<T>(global::System.Threading.Tasks.Task<T> task) =>
            global::Microsoft.FSharp.Control.FSharpAsync.AwaitTask(task);
    }
}
