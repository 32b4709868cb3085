// The schedule merge tool of the open-schedules dialog, taken out of DatasetManagement.OpenProjectModel and
// DatasetManagement.ControlModule; its run is Streams.ScheduleMerge.mergeSchedules.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows.Input;
using Da.Streams;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Da
{
    public static partial class DatasetManagement
    {
    public partial class ScheduleMergeVM : INotifyPropertyChanged {

        /// <summary>
        /// Exposes the merge tool's bindable properties and commands and funnels every change
        /// through `update…` methods that raise `PropertyChanged`. Some of them also raise
        /// `CanProceed`. `updateErrorMessage` and `updateSuccessMessage` set the error flag before
        /// the text. `MergeProgress` and `MergeRun` hold the view model for the worker. `MergeRun`
        /// reads the folders, flags and encoding index when it starts and passes them to
        /// `ScheduleMerge.mergeSchedules`. Each command class keeps its view model and the shared
        /// change event. The setter writes only on a real change.
        /// </summary>
        public bool ConsolidateOutput {
            get {
                return consolidateOutput;
            }
            set {
                if (value != consolidateOutput) {
                    this.updateConsolidateOutput(value);
                }
            }
        }

        public DatasetManagement.BrowseInputDirCommand BrowseInputDirCommand {
            get {
                return browseInputDirCommand;
            }
        }

        public DatasetManagement.BrowseOutputDirCommand BrowseOutputDirCommand {
            get {
                return browseOutputDirCommand;
            }
        }

        public DatasetManagement.ProceedCommand ProceedCommand {
            get {
                return proceedCommand;
            }
        }

        public DatasetManagement.CancelCommand CancelCommand {
            get {
                return cancelCommand;
            }
        }

        public DatasetManagement.OpenExcelCommand OpenExcelCommand {
            get {
                return openExcelCommand;
            }
        }

        /// <summary>
        /// This setter and the ones below always write and notify, even when the value is
        /// unchanged.
        /// </summary>
        public int PercentComplete {
            get {
                return percentComplete;
            }
            set {
                this.updatePercentComplete(value);
            }
        }

        public bool IsBusy {
            get {
                return isBusy;
            }
            set {
                this.updateIsBusy(value);
            }
        }

        public string ResultMessage {
            get {
                return resultMessage;
            }
            set {
                this.updateResultMessage(value);
            }
        }

        public bool ResultMessageIsError {
            get {
                return resultMessageIsError;
            }
            set {
                this.updateResultMessageIsError(value);
            }
        }

        public event Action<bool> CloseRequested {
            add {
                closeRequestedEvent.Publish.AddHandler(value);
            }
            remove {
                closeRequestedEvent.Publish.RemoveHandler(value);
            }
        }

        /// <summary>
        /// Implemented explicitly and backed by `ev`, so only code holding the interface can
        /// subscribe.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged {
            add {
                ev.Publish.AddHandler(value);
            }

            remove {
                ev.Publish.RemoveHandler(value);
            }
        }

        internal void updateIsBusy(bool newIsBusy) {
            isBusy = newIsBusy;
            ev.Trigger(this, new PropertyChangedEventArgs("IsBusy"));
        }

        internal void updatePercentComplete(int newPercentComplete) {
            percentComplete = newPercentComplete;
            ev.Trigger(this, new PropertyChangedEventArgs("PercentComplete"));
        }

        internal void updateResultMessage(string newResultMessage) {
            resultMessage = newResultMessage;
            ev.Trigger(this, new PropertyChangedEventArgs("ResultMessage"));
        }

        internal void updateResultMessageIsError(bool newResultMessageIsError) {
            resultMessageIsError = newResultMessageIsError;
            ev.Trigger(this, new PropertyChangedEventArgs("ResultMessageIsError"));
        }

        /// <summary>
        /// `CanProceed` is raised as well, although its value reads only busy state and the
        /// folders.
        /// </summary>
        internal void updateConsolidateOutput(bool newFlag) {
            consolidateOutput = newFlag;
            ev.Trigger(this, new PropertyChangedEventArgs("ConsolidateOutput"));
            ev.Trigger(this, new PropertyChangedEventArgs("CanProceed"));
        }

        internal void updateAutoDetect(bool newFlag) {
            autoDetect = newFlag;
            ev.Trigger(this, new PropertyChangedEventArgs("AutoDetect"));
            ev.Trigger(this, new PropertyChangedEventArgs("CanProceed"));
        }

        internal void updateOutputDir(string newOutputDir) {
            outputDir = newOutputDir;
            ev.Trigger(this, new PropertyChangedEventArgs("OutputDir"));
            ev.Trigger(this, new PropertyChangedEventArgs("CanProceed"));
        }

        internal void updateInputDir(string newInputDir) {
            inputDir = newInputDir;
            ev.Trigger(this, new PropertyChangedEventArgs("InputDir"));
            ev.Trigger(this, new PropertyChangedEventArgs("CanProceed"));
        }

        /// <summary>
        /// The flag is set before the text, so a view reacting to the message change already sees
        /// the new error state.
        /// </summary>
        internal void updateErrorMessage(string msg) {
            this.updateResultMessageIsError(true);
            this.updateResultMessage(msg);
        }

        internal void updateSuccessMessage(string msg) {
            this.updateResultMessageIsError(false);
            this.updateResultMessage(msg);
        }

        /// <summary>
        /// `T` is formatted by interpolation, so any value works through its `ToString`, and the
        /// path is quoted so that spaces survive as one argument.
        /// </summary>
        internal void tryOpenInExcel<T>(T file) {
            try {
                // Starts the named executable with the quoted path as its argument; a failure such
                // as a missing executable goes to the fallback below.
                var psi = new ProcessStartInfo("excel.exe", $"\"{file}\"");
                psi.UseShellExecute = true;
                var p = Process.Start(psi);
                // `Process.Start` can return `null` through the shell; disposing only releases the
                // handle and does not wait for the program.
                if (p != null)
                    p.Dispose();
            } catch (Exception) {
                try {
                    // The fallback hands the path itself to the shell, which opens the file or
                    // folder with its associated program; a failure here is ignored.
                    var psi = new ProcessStartInfo($"\"{file}\"");
                    psi.UseShellExecute = true;
                    var p = Process.Start(psi);
                    if (p != null)
                        p.Dispose();
                } catch (Exception) {
                }
            }
        }
    }

    [Serializable]
    internal sealed class MergeProgress {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public DatasetManagement.ScheduleMergeVM @this;

        /// <summary>
        /// Called only by the merge continuation, with 100 after a successful run.
        /// </summary>
        internal void Invoke(int percent) {
            this.@this.updatePercentComplete(percent);
        }
    }

    [Serializable]
    internal sealed class MergeRun {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public DatasetManagement.ScheduleMergeVM @this;
        public CancellationToken token;

        /// <summary>
        /// Reads the view model's fields on the worker thread at the time it starts, mapping the
        /// two flags to the library's mode enums.
        /// </summary>
        internal void Invoke() {
            ScheduleMerge.ScheduleMergeMode mode;
            if (this.@this.autoDetect) {
                mode = ScheduleMerge.ScheduleMergeMode.Auto;
            } else {
                mode = ScheduleMerge.ScheduleMergeMode.Manual;
            }
            ScheduleMerge.ScheduleMergeOutputMode outputMode;
            if (this.@this.consolidateOutput) {
                outputMode = ScheduleMerge.ScheduleMergeOutputMode.SingleFile;
            } else {
                outputMode = ScheduleMerge.ScheduleMergeOutputMode.ByDataDate;
            }
            // An index outside `Types.encodings` throws here and the run ends with the
            // unknown-reason message.
            Encoding encoding = Types.encodings[this.@this.encodingIdx].encoding;
            // The output folder is passed before the input folder. A cancelled token is expected
            // to end the call with `OperationCanceledException`.
            ScheduleMerge.mergeSchedules(token, this.@this.outputDir, this.@this.inputDir, outputMode, mode, encoding);
        }
    }


        public partial class BrowseInputDirCommand : ICommand
        {
            /// <summary>
            /// Set by the view model's constructor, along with the shared event below.
            /// </summary>
            internal ScheduleMergeVM vm;
            internal FSharpEvent<EventHandler, EventArgs> ev;
        }

        public partial class BrowseOutputDirCommand : ICommand
        {
            internal ScheduleMergeVM vm;
            internal FSharpEvent<EventHandler, EventArgs> ev;
        }

        public partial class ProceedCommand : ICommand
        {
            internal ScheduleMergeVM vm;
            internal FSharpEvent<EventHandler, EventArgs> ev;
        }

        public partial class CancelCommand : ICommand
        {
            internal ScheduleMergeVM vm;
            internal FSharpEvent<EventHandler, EventArgs> ev;
        }

        public partial class OpenExcelCommand : ICommand
        {
            internal ScheduleMergeVM vm;
            internal FSharpEvent<EventHandler, EventArgs> ev;
        }


    }
}
