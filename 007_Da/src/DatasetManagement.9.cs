namespace Da;

using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Controls;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;


public static partial class DatasetManagement {
    public partial class ScheduleMergeVM : INotifyPropertyChanged {

        public bool ConsolidateOutput {
            get {
                return consolidateOutput;
            }
            set {
                // Only a real change raises PropertyChanged here. The other public setters always
                // raise it, even when the value is unchanged.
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

        /// <summary>
        /// Handlers attach to the F# event closeRequestedEvent, and this event has no backing field
        /// of its own.
        /// </summary>
        public event Action<bool> CloseRequested {
            add {
                closeRequestedEvent.Publish.AddHandler(value);
            }
            remove {
                closeRequestedEvent.Publish.RemoveHandler(value);
            }
        }

        /// <summary>
        /// Implemented explicitly and backed by the F# event ev. Every update method raises
        /// notifications through ev.Trigger.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged {
            add {
                ev.Publish.AddHandler(value);
            }

            remove {
                ev.Publish.RemoveHandler(value);
            }
        }

        /// <summary>
        /// Always raises PropertyChanged, even when the value is unchanged.
        /// </summary>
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

        internal void updateConsolidateOutput(bool newFlag) {
            consolidateOutput = newFlag;
            ev.Trigger(this, new PropertyChangedEventArgs("ConsolidateOutput"));
            // The four input fields each also raise CanProceed. Any binding on it is then re-read
            // whenever one of them changes.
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
        /// Sets the flag before the message. When the ResultMessage notification fires, a handler
        /// already sees the error state that matches the new text.
        /// </summary>
        internal void updateErrorMessage(string msg) {
            this.updateResultMessageIsError(true);
            this.updateResultMessage(msg);
        }

        /// <summary>
        /// Same order as updateErrorMessage: the flag is cleared before the message changes.
        /// </summary>
        internal void updateSuccessMessage(string msg) {
            this.updateResultMessageIsError(false);
            this.updateResultMessage(msg);
        }

        /// <summary>
        /// Tries Excel first, then falls back to whatever program the shell links to the file. Any
        /// exception from either attempt is swallowed, so a failure shows the user nothing. The
        /// file is turned into text through string interpolation.
        /// </summary>
        internal void tryOpenInExcel<T>(T file) {
            try {
                // The path is wrapped in quotes so that a path with spaces arrives at Excel as a
                // single argument.
                var psi = new ProcessStartInfo("excel.exe", $"\"{file}\"");
                psi.UseShellExecute = true;
                var p = Process.Start(psi);
                // Start can return null when the shell hands the file to a process that is already
                // running. Disposing only frees the handle; the started program keeps running.
                if (p != null)
                    p.Dispose();
            } catch (Exception) {
                // Reached on any failure of the first start, such as Excel not being found. The
                // quoted file path itself becomes the target, so the shell opens it by its
                // extension.
                try {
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
        /// Only forwards the value, so PropertyChanged is raised on whichever thread calls this.
        /// The value is stored without any clamping.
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
        /// The view model's fields are read when Invoke runs, not when this object is built.
        /// Changes made before the run starts are therefore picked up.
        /// </summary>
        internal void Invoke() {
            ScheduleMerge.ScheduleMergeMode mode;
            // A true autoDetect selects Auto mode, and false selects Manual.
            if (this.@this.autoDetect) {
                mode = ScheduleMerge.ScheduleMergeMode.Auto;
            } else {
                mode = ScheduleMerge.ScheduleMergeMode.Manual;
            }
            ScheduleMerge.ScheduleMergeOutputMode outputMode;
            // A true consolidateOutput writes one single file; false writes one file per data
            // date.
            if (this.@this.consolidateOutput) {
                outputMode = ScheduleMerge.ScheduleMergeOutputMode.SingleFile;
            } else {
                outputMode = ScheduleMerge.ScheduleMergeOutputMode.ByDataDate;
            }
            // encodingIdx indexes Types.encodings directly. An index outside its range throws
            // before any merging starts.
            Encoding encoding = Types.encodings[this.@this.encodingIdx].encoding;
            // Note the argument order: the output folder comes before the input folder. The token
            // is passed through, so cancelling it is left to mergeSchedules.
            ScheduleMerge.mergeSchedules(token, this.@this.outputDir, this.@this.inputDir, outputMode, mode, encoding);
        }
    }

    [Serializable]
    public sealed partial class OpenProjectModel : IEquatable<OpenProjectModel>, IStructuralEquatable {
        /// <summary>
        /// Every backing field is hidden from the debugger, and the public read-only properties
        /// below expose them in that view.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Types.DatabaseMetadata _database;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IOpenedDatasetNode[] _rootNodes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpSet<int> _inactiveNodes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int _nextNodeId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool _alignActivities;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpMap<int, Tuple<string, string>> _storageErrors;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpMap<int, Tuple<string, string>> _dataErrors;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool _hasNameBeenEdited;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _analysisSetName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool _isBusy;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool _isQuickLoadRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> _processingMessage;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal NodeStats _nodeStats;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal StoredDataset[] _storedDatasets;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<int> _selectedStoredDatasetIdx;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal SuperListBoxController _storedDatasetsListBoxController;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal StoredDatasetsSearchProvider _storedDatasetsSearchProvider;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpValueOption<Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset>> _loadedDataset;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpValueOption<SuperListBoxItem[]> _storedDatasetItems;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpValueOption<SuperListBoxItem[]> _filteredStoredDatasetItems;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpValueOption<XerCatalog.ExportXerCatalogVM> _exportXerCatalogVM;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int _exportXerCatalogCounter;

        /// <summary>
        /// A ValueOption holding the schedule-merge view model, next to a counter of its own, in
        /// the same layout as the export catalog pair above.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpValueOption<ScheduleMergeVM> _scheduleMergeVM;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int _scheduleMergeCounter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int _counter24;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int _counter25;

        /// <summary>
        /// The number in each CompilationMapping attribute is the field's position in the record,
        /// from 0 to 16 here. A new exposed field needs the next unused index.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Types.DatabaseMetadata database {
            [DebuggerNonUserCode]
            get {
                return _database;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public IOpenedDatasetNode[] rootNodes {
            [DebuggerNonUserCode]
            get {
                return _rootNodes;
            }   
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public FSharpSet<int> inactiveNodes{
            [DebuggerNonUserCode]
            get {
                return _inactiveNodes;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public int nextNodeId{
            [DebuggerNonUserCode]
            get {
                return _nextNodeId;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public bool alignActivities{
            [DebuggerNonUserCode]
            get {
                return _alignActivities;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public FSharpMap<int, Tuple<string, string>> storageErrors {
            [DebuggerNonUserCode]
            get {
                return _storageErrors;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public FSharpMap<int, Tuple<string, string>> dataErrors {
            [DebuggerNonUserCode]
            get {
                return _dataErrors;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public bool hasNameBeenEdited {
            [DebuggerNonUserCode]
            get {
                return _hasNameBeenEdited;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public string analysisSetName {
            [DebuggerNonUserCode]
            get {
                return _analysisSetName;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 9)]
        public bool isBusy {
            [DebuggerNonUserCode]
            get {
                return _isBusy;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 10)]
        public bool isQuickLoadRequested {
            [DebuggerNonUserCode]
            get {
                return _isQuickLoadRequested;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 11)]
        public FSharpOption<string> processingMessage {
            [DebuggerNonUserCode]
            get {
                return _processingMessage;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 12)]
        public NodeStats nodeStats {
            [DebuggerNonUserCode]
            get {
                return _nodeStats;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 13)]
        public StoredDataset[] storedDatasets{
            [DebuggerNonUserCode]
            get {
                return _storedDatasets;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 14)]
        public FSharpOption<int> selectedStoredDatasetIdx {
            [DebuggerNonUserCode]
            get {
                return _selectedStoredDatasetIdx;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 15)]
        public SuperListBoxController storedDatasetsListBoxController {
            [DebuggerNonUserCode]
            get {
                return _storedDatasetsListBoxController;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 16)]
        public StoredDatasetsSearchProvider storedDatasetsSearchProvider {
            [DebuggerNonUserCode]
            get {
                return _storedDatasetsSearchProvider;
            }
        }
    }
}
