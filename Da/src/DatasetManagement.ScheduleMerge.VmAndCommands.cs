// The schedule merge tool's state, its run and its commands (DatasetManagement.ScheduleMerge.cs
// holds the notifications and the run's pieces).
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Da.Streams;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Da
{
    public static partial class DatasetManagement
    {
        public partial class ScheduleMergeVM
        {
            /// <summary>
            /// Holds the schedule merge tool's settings, run state and commands, and runs one merge
            /// at a time on a worker thread. The five commands share the `commandsChanged` event,
            /// so one trigger makes every bound control re-query `CanExecute`. `startMerge` marks
            /// the tool busy, starts a cancellation session and runs `MergeRun` through `Task.Run`.
            /// A continuation then writes the result message, clears the busy flag and refreshes
            /// the commands. A close or exit asked for during the run cancels the session, and
            /// `CloseRequested` is raised again only after the continuation has finished.
            /// </summary>
            internal int encodingIdx;
            /// <summary>
            /// Backs `PropertyChanged`; `Trigger` calls the subscribed handlers at once on the
            /// calling thread.
            /// </summary>
            internal FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs> ev = new FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs>();
            /// <summary>
            /// Raised with `true` after a deferred `TryClose`, and with `false` by an idle Cancel
            /// or after a deferred `TryExit` alone.
            /// </summary>
            internal FSharpDelegateEvent<Action<bool>> closeRequestedEvent = new FSharpDelegateEvent<Action<bool>>();
            internal FSharpEvent<EventHandler, EventArgs> commandsChanged = new FSharpEvent<EventHandler, EventArgs>();
            internal bool consolidateOutput = true;
            internal bool autoDetect = true;
            internal string inputDir = "";
            internal string outputDir = "";
            internal bool isBusy;
            internal int percentComplete;
            internal string resultMessage = "";
            internal bool resultMessageIsError;
            internal readonly Helpers.CancellationSessionManager cancellationManager = new Helpers.CancellationSessionManager();
            /// <summary>
            /// Set only while busy; the merge continuation reads these flags to decide whether to
            /// raise `CloseRequested` once the run stops.
            /// </summary>
            internal bool overallCloseRequested;
            internal bool exitRequested;
            /// <summary>The last run's merged file (SingleFile) or output folder (ByDataDate), once it succeeded.</summary>
            internal string mergedOutput;
            /// <summary>
            /// Holds the latest merge task including its continuation, so awaiting it waits until
            /// the result message and busy flag are settled.
            /// </summary>
            internal Task pendingOperation = Task.CompletedTask;
            internal BrowseInputDirCommand browseInputDirCommand;
            internal BrowseOutputDirCommand browseOutputDirCommand;
            internal ProceedCommand proceedCommand;
            internal CancelCommand cancelCommand;
            internal OpenExcelCommand openExcelCommand;

            /// <summary>The tool opens with the encoding stored for it, one merged file and automatic id matching.</summary>
            public ScheduleMergeVM(int encodingIdx)
            {
                // Each command receives this view model's `commandsChanged`, so the commands all
                // raise `CanExecuteChanged` together.
                this.encodingIdx = encodingIdx;
                browseInputDirCommand = new BrowseInputDirCommand { vm = this, ev = commandsChanged };
                browseOutputDirCommand = new BrowseOutputDirCommand { vm = this, ev = commandsChanged };
                proceedCommand = new ProceedCommand { vm = this, ev = commandsChanged };
                cancelCommand = new CancelCommand { vm = this, ev = commandsChanged };
                openExcelCommand = new OpenExcelCommand { vm = this, ev = commandsChanged };
            }

            public int EncodingIdx
            {
                get => encodingIdx;
                set => encodingIdx = value;
            }

            /// <summary>
            /// Changing the folder also triggers `commandsChanged`, because `ProceedCommand`'s
            /// `CanExecute` depends on both folders.
            /// </summary>
            public string InputDir
            {
                get => inputDir;
                set
                {
                    if (value != inputDir)
                    {
                        updateInputDir(value);
                        commandsChanged.Trigger(this, EventArgs.Empty);
                    }
                }
            }

            public string OutputDir
            {
                get => outputDir;
                set
                {
                    if (value != outputDir)
                    {
                        updateOutputDir(value);
                        commandsChanged.Trigger(this, EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Writes only on a real change, and triggers no `commandsChanged` because no command's
            /// `CanExecute` reads this flag.
            /// </summary>
            public bool AutoDetect
            {
                get => autoDetect;
                set
                {
                    if (value != autoDetect)
                        updateAutoDetect(value);
                }
            }

            /// <summary>Both folders are chosen and no merge runs.</summary>
            public bool CanProceed => !isBusy && !string.IsNullOrEmpty(inputDir) && !string.IsNullOrEmpty(outputDir);

            /// <summary>
            /// While a merge runs, the close is refused and recorded and the session is cancelled;
            /// the continuation later raises `CloseRequested(true)`.
            /// </summary>
            public bool TryClose()
            {
                if (isBusy)
                {
                    overallCloseRequested = true;
                    cancellationManager.TryCancelCurrentSession();
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Same as `TryClose`, but only `exitRequested` is recorded, so if it is the only flag
            /// set the deferred `CloseRequested` carries `false`.
            /// </summary>
            public bool TryExit()
            {
                if (isBusy)
                {
                    exitRequested = true;
                    cancellationManager.TryCancelCurrentSession();
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Merges on a worker thread; the result comes back as the tool's message (and on the
            /// caller's synchronization context when it has one). A close asked for meanwhile is
            /// asked again once the merge has stopped.
            /// </summary>
            internal Task startMerge()
            {
                // Clearing the last output first keeps `OpenExcelCommand` disabled during the run
                // and after any failure.
                mergedOutput = null;
                updateIsBusy(true);
                updatePercentComplete(0);
                updateSuccessMessage("");
                ev.Trigger(this, new PropertyChangedEventArgs("CanProceed"));
                // Runs after `isBusy` is set, so the commands re-query and see the tool as busy.
                commandsChanged.Trigger(this, EventArgs.Empty);
                var progress = new MergeProgress { @this = this };
                var run = new MergeRun { @this = this, token = cancellationManager.StartSession() };
                // The mode and output path are captured now, so a later toggle of
                // `ConsolidateOutput` does not change this run's success message or the path that
                // is opened.
                bool single = consolidateOutput;
                string output = single ? ScheduleMerge.singleFileOutputPath(outputDir) : outputDir;
                // With a UI synchronization context, the continuation's property updates run on
                // that thread; otherwise they run on the thread pool.
                TaskScheduler scheduler = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
                // `Task.Run` is given no token, so a cancellation thrown inside the run usually
                // arrives as a fault whose inner exception is `OperationCanceledException`.
                pendingOperation = Task.Run(run.Invoke).ContinueWith(t =>
                {
                    // Checked first, so a cancelled run never falls into the generic failure
                    // branch; any other exception, such as a bad encoding index, gives the
                    // unknown-reason message.
                    if (t.IsCanceled || t.Exception?.InnerException is OperationCanceledException)
                        updateErrorMessage("The merge was cancelled.");
                    else if (t.Exception?.InnerException is XerCatalog.ErrorMessageException message)
                        updateErrorMessage(message.Data0);
                    else if (t.IsFaulted)
                        updateErrorMessage("The merge failed for an unknown reason; please contact Belrovel.");
                    else
                    {
                        // Only a successful run sets the output and forces the bar to 100.
                        mergedOutput = output;
                        progress.Invoke(100);
                        updateSuccessMessage(single
                            ? "The schedules were merged into \"" + output + "\"."
                            : "The schedules were merged into one file per data date in \"" + output + "\".");
                    }
                    updateIsBusy(false);
                    ev.Trigger(this, new PropertyChangedEventArgs("CanProceed"));
                    commandsChanged.Trigger(this, EventArgs.Empty);
                    // Checked after busy is cleared, so a handler that closes the tool finds
                    // `TryClose` returning true.
                    if (overallCloseRequested || exitRequested)
                        closeRequestedEvent.Trigger(new object[] { overallCloseRequested });
                }, scheduler);
                return pendingOperation;
            }
        }

        public partial class BrowseInputDirCommand
        {
            /// <summary>
            /// Subscribes to the shared `commandsChanged` event, so any trigger from the view model
            /// re-queries this command.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add => ev.Publish.AddHandler(value);
                remove => ev.Publish.RemoveHandler(value);
            }

            public bool CanExecute(object parameter) => !vm.isBusy;

            public void Execute(object parameter)
            {
                // F# `None` arrives as `null`; a dismissed dialog leaves the folder unchanged,
                // while a choice goes through the property so that notifications fire.
                FSharpOption<string> folder = chooseFolder("Choose the folder of .xer files to merge", vm.inputDir);
                if (folder != null)
                    vm.InputDir = folder.Value;
            }
        }

        public partial class BrowseOutputDirCommand
        {
            public event EventHandler CanExecuteChanged
            {
                add => ev.Publish.AddHandler(value);
                remove => ev.Publish.RemoveHandler(value);
            }

            public bool CanExecute(object parameter) => !vm.isBusy;

            public void Execute(object parameter)
            {
                FSharpOption<string> folder = chooseFolder("Choose the folder for the merged .xer files", vm.outputDir);
                if (folder != null)
                    vm.OutputDir = folder.Value;
            }
        }

        public partial class ProceedCommand
        {
            public event EventHandler CanExecuteChanged
            {
                add => ev.Publish.AddHandler(value);
                remove => ev.Publish.RemoveHandler(value);
            }

            public bool CanExecute(object parameter) => vm.CanProceed;

            public void Execute(object parameter)
            {
                // Checked again because `Execute` can be called without a prior `CanExecute`, and
                // it stops a second merge from starting while one is busy.
                if (vm.CanProceed)
                    vm.startMerge();
            }
        }

        /// <summary>Cancels a running merge; otherwise closes the tool.</summary>
        public partial class CancelCommand
        {
            public event EventHandler CanExecuteChanged
            {
                add => ev.Publish.AddHandler(value);
                remove => ev.Publish.RemoveHandler(value);
            }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
            {
                // Cancel stays enabled: while busy it only cancels the session, and the
                // continuation reports "cancelled".
                if (vm.isBusy)
                    vm.cancellationManager.TryCancelCurrentSession();
                else
                    vm.closeRequestedEvent.Trigger(new object[] { false });
            }
        }

        /// <summary>Opens the merged file (or the folder of merged files) of the last run.</summary>
        public partial class OpenExcelCommand
        {
            public event EventHandler CanExecuteChanged
            {
                add => ev.Publish.AddHandler(value);
                remove => ev.Publish.RemoveHandler(value);
            }

            /// <summary>
            /// Disabled while a run is busy and after any run that did not succeed, because
            /// `startMerge` clears `mergedOutput`.
            /// </summary>
            public bool CanExecute(object parameter) => !vm.isBusy && vm.mergedOutput != null;

            public void Execute(object parameter)
            {
                // The condition is checked again because `Execute` may be called directly.
                if (CanExecute(parameter))
                    vm.tryOpenInExcel(vm.mergedOutput);
            }
        }
    }
}
