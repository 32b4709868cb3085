/*
 * Holds the state behind a schedule export dialog and the background machinery that turns gantt
 * structure requests into row encodings. ExportVM keeps the chosen export mode, the per-period
 * options, progress, and a result message. Each of its setters raises PropertyChanged for itself
 * and for the derived properties it affects, such as CanExport. StartExport resets progress and
 * clears the message, and StopExport resets progress and turns the export outcome into a
 * user-facing message through SetResult. StructureProcessor runs a single background loop that
 * reads requests from a channel and passes each one to UpdateGanttChart; StartProcessingRequests
 * must be called before SubmitRequest. Its filter helpers fill one shared bool buffer and return
 * it as a byte span.
 */
namespace Da
{


    using System;
    using System.ComponentModel;
    using Microsoft.FSharp.Core;
    using UtilFs.Collections;
    using Drarotro.Scheduling;
    using static Drarotro.Scheduling.Calendars;

    using ST = System.Threading;
    using STT = System.Threading.Tasks;
    using STC = System.Threading.Channels;
    using System.Collections.Generic;
    using static Da.Arrows.Core;


    public static partial class Gantt
    {

        public partial class ExportVM : INotifyPropertyChanged
        {

            /// <summary>
            /// Changing the mode also changes both radio-style flags and CanExport, so
            /// notifications are raised for all four and every bound control refreshes together.
            /// </summary>
            public ExportMode ExportMode 
            { 
                get => this.exportMode;
                set
                {
                    this.exportMode = value;
                    this.ev.Trigger(this, new(nameof(this.ExportMode)));
                    this.ev.Trigger(this, new(nameof(this.IsExportModeSelectedTimelineNode)));
                    this.ev.Trigger(this, new(nameof(this.IsExportModePerPeriodSnapshots)));
                    this.ev.Trigger(this, new(nameof(this.CanExport)));
                }
            }

            /// <summary>
            /// Radio-button style flag: setting it to true selects this mode through the ExportMode
            /// setter. Setting it to false is ignored, so the mode changes only when some option is
            /// set to true.
            /// </summary>
            public bool IsExportModeSelectedTimelineNode
            {
                get => this.exportMode.Equals(ExportMode.SelectedTimelineNode);
                set
                {
                    if (value)
                    {
                        this.ExportMode = ExportMode.SelectedTimelineNode;
                        this.ev.Trigger(this, new(nameof(this.IsExportModeSelectedTimelineNode)));
                    }
                }
            }

            /// <summary>
            /// Same pattern as IsExportModeSelectedTimelineNode, but for the per-period mode;
            /// assigning false leaves the mode unchanged.
            /// </summary>
            public bool IsExportModePerPeriodSnapshots
            {
                get => this.exportMode.Equals(ExportMode.PerPeriodSnapshots);
                set
                {
                    if (value)
                    {
                        this.ExportMode = ExportMode.PerPeriodSnapshots;
                        this.ev.Trigger(this, new(nameof(this.IsExportModePerPeriodSnapshots)));
                    }
                }
            }

            /// <summary>
            /// Also raises CanExport, because per-period export needs at least one of this flag or
            /// ExportHalfStep to be set.
            /// </summary>
            public bool ExportStartOfPeriod 
            { 
                get => this.exportStartOfPeriod;
                set
                {
                    exportStartOfPeriod = value;
                    ev.Trigger(this, new(nameof(ExportStartOfPeriod)));
                    ev.Trigger(this, new(nameof(CanExport)));
                }
            }

            /// <summary>
            /// Second per-period option; as with ExportStartOfPeriod, changing it can flip
            /// CanExport.
            /// </summary>
            public bool ExportHalfStep
            { 
                get => exportHalfStep; 
                set
                {
                    exportHalfStep = value;
                    ev.Trigger(this, new(nameof(ExportHalfStep)));
                    ev.Trigger(this, new(nameof(CanExport)));
                }
            }

            /// <summary>
            /// Computed only, with no backing field. The ExportMode, ExportStartOfPeriod and
            /// ExportHalfStep setters raise its change notification.
            /// </summary>
            public bool CanExport
            {
                get 
                {
                    // A null or empty ExportDirectory disables export in every mode.
                    if (string.IsNullOrEmpty(this.ExportDirectory))
                        return false;

                    // Per-period snapshots need at least one snapshot point. For example, with
                    // both ExportStartOfPeriod and ExportHalfStep false, this test fails; the mode
                    // is not SelectedTimelineNode either, so the result is false.
                    if (this.ExportMode.Equals(ExportMode.PerPeriodSnapshots) && (this.ExportStartOfPeriod || this.ExportHalfStep))
                        return true;
                    
                    if (this.ExportMode.Equals(ExportMode.SelectedTimelineNode))
                        return true;

                    // Any other ExportMode value falls through to false.
                    return false;
                }
            }

            public int PercentComplete 
            { 
                get => percentComplete;
                set
                {
                    percentComplete = value;
                    ev.Trigger(this, new(nameof(PercentComplete)));
                }
            }

            public bool IsExporting 
            { 
                get => isExporting;
                set
                {
                    isExporting = value;
                    ev.Trigger(this, new(nameof(IsExporting)));
                }
            }

            public bool AutoOpen
            {
                get => autoOpen;
                set
                {
                    autoOpen = value;
                    ev.Trigger(this, new(nameof(AutoOpen)));
                }
            }

            public string ResultMessage
            {
                get => resultMessage;
                set
                {
                    resultMessage = value;
                    ev.Trigger(this, new(nameof(ResultMessage)));
                }
            }

            public bool ResultMessageIsError
            {
                get => resultMessageIsError;
                set
                {
                    resultMessageIsError = value;
                    ev.Trigger(this, new(nameof(ResultMessageIsError)));
                }
            }

            /// <summary>
            /// Used before an export starts and when a run ends with a result other than Complete.
            /// </summary>
            public void ClearResult()
            {
                this.ResultMessage = "";
                this.ResultMessageIsError = false;
            }

            /// <summary>
            /// Turns the outcome of an export into the message shown to the user. Only a Complete
            /// result produces a message; any other Cancellable case clears the message instead.
            /// </summary>
            public void SetResult(Types.Cancellable<FSharpValueOption<ExportError>> result)
            {
                switch (result)
                {
                    case Types.Cancellable<FSharpValueOption<ExportError>>.Complete complete:
                        FSharpValueOption<ExportError> exportError = complete.Item;
                        // ValueNone inside Complete means the export finished with no error.
                        if (exportError.IsNone)
                        {
                            this.ResultMessage = 
                                "Schedule(s) successfully exported.";
                            this.ResultMessageIsError = false;
                        }
                        else
                        {
                            ExportError err = exportError.Item;
                            // Each ExportError tag gets its own explanation. ScheduleExportFailed
                            // is unpacked one level further, so the message can name the specific
                            // file problem.
                            switch (err.Tag)
                            {
                                case ExportError.Tags.CouldNotCreateDirectory:
                                    this.ResultMessage =
                                        "Export failed: the output directory could not be created; please try creating the directory manually.";
                                    break;

                                case ExportError.Tags.DirectoryOverwriteScanFailed:
                                    this.ResultMessage =
                                        "Export failed: an error occurred when attempting to scan the output directory for pre-existing files.";
                                    break;

                                case ExportError.Tags.ScheduleExportFailed:
                                    Drarotro.XerOutput.ExportScheduleError exportScheduleError = ((ExportError.ScheduleExportFailed)err).Item;
                                    switch (exportScheduleError.Tag)
                                    {
                                        case Drarotro.XerOutput.ExportScheduleError.Tags.FileNotFound:
                                            this.ResultMessage =
                                                "Export failed: one or more of the original .xer files could not be found (have they been moved since opening the dataset?)";
                                            break;

                                        case Drarotro.XerOutput.ExportScheduleError.Tags.FileOpenFailed:
                                            this.ResultMessage =
                                                "Export failed: one or more of the original .xer files could not be opened";
                                            break;

                                        case Drarotro.XerOutput.ExportScheduleError.Tags.FileCreationFailed:
                                            this.ResultMessage =
                                                "Export failed: one or more of the exported files could not be created (is the export directory protected?)";
                                            break;

                                        case Drarotro.XerOutput.ExportScheduleError.Tags.FileInvalidFormat:
                                            this.ResultMessage =
                                                "Export failed: one or more of the original .xer files has an invalid format";
                                            break;

                                        // Schedule-export tags not listed above fall back to a
                                        // generic failure message.
                                        default:
                                            this.ResultMessage =
                                                "The export failed; please contact Belrovel.";
                                            break;
                                    }
                                    break;

                                // Top-level error tags not listed above also get the generic
                                // message, so every error case still shows text.
                                default:
                                    this.ResultMessage =
                                        "The export failed; please contact Belrovel.";
                                    break;
                            }
                            // Set after the switch, so every error branch, including the generic
                            // ones, is flagged as an error.
                            this.ResultMessageIsError = true;
                        }
                        break;

                    default:
                        this.ClearResult();
                        break;
                }
            }

            /// <summary>
            /// Call before running an export. It clears any earlier message, so a stale result is
            /// not shown while progress starts again from zero.
            /// </summary>
            public void StartExport()
            {
                this.ClearResult();
                this.PercentComplete = 0;
                this.IsExporting = true;
            }

            /// <summary>
            /// Progress and the exporting flag are reset before the result is applied, so the final
            /// message appears with the exporting state already off.
            /// </summary>
            public void StopExport(Types.Cancellable<FSharpValueOption<ExportError>> result)
            {
                this.PercentComplete = 0;
                this.IsExporting = false;
                this.SetResult(result);
            }

            /// <summary>
            /// Explicit interface implementation: handlers added or removed here are attached to
            /// ev.Publish, so they receive every notification the setters raise through Trigger.
            /// </summary>
            event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
            {
                add => this.ev.Publish.AddHandler(value);
                remove => this.ev.Publish.RemoveHandler(value);
            }
        }


        /// <summary>
        /// Data structure for requesting a gantt structure. Can be serialized/deserialized.
        /// </summary>
        /// <param name="updateImmediately"> Update the gantt chart after each iteration. If false, the gantt structure will be computed first and then submitted all at once. </param>
        [Serializable]
        public sealed record StructureRequest
        (
            bool updateImmediately,
            
            PartitionedDataset dataset, 
            
            Simulation.SimulationPtr simPtr, 
            
            FilterGroupSortOptions options
        );


        /// <summary>
        /// Data structure returned by our computed gantt structure. Can be serialized/deserialized.
        /// <para> The encoding is interpreted as follows: </para>
        /// <code>
        /// for each row of the gantt chart:
        ///     int entityIndexInPart
        ///     int fluxIndexInPart
        ///     byte colorEncoding
        /// </code>
        /// </summary>
        [Serializable]
        public readonly record struct StructureUpdate
        (
            StructureRequest request,
            List<int> encoding
        );


        /// <summary>
        /// Takes requests and updates the gantt chart based on them. Call <c>Dispose()</c> when done to release all resources.
        /// <para>
        /// This class is mainly intended to be used whenever the request is already serialized and sent to us (like if the WPF UI requests a change)
        /// </para>
        /// </summary>
        [Serializable]
        public partial class StructureProcessor : IDisposable
        {
            /// <summary>
            /// Shared inputs passed to UpdateGanttChart for every request; the dataset, simulation
            /// pointer and options come from each request itself.
            /// </summary>
            internal GanttWbsActivityUnificationTree wbsUnificationTree;
            internal Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule;
            internal ScheduleCaching.ScheduleInputsOutputsCache inputsOutputsCache;

            /// <summary>
            /// Invoked with a null argument by updateTimerTick after the timer fires.
            /// </summary>
            internal FSharpFunc<Unit, Unit> dispatchStructureUpdate;


            /// <summary>
            /// SubmitRequest writes into this channel, and the loop started by
            /// StartProcessingRequests reads from it.
            /// </summary>
            internal STC.Channel<StructureRequest> latestRequestChannel;

            /// <summary>
            /// Guards StartProcessingRequests and SubmitRequest; it is set to true when the loop is
            /// started.
            /// </summary>
            internal bool isProcessing = false;
            internal bool isStopping = false; // Used only to provide some more useful error messages

            /// <summary>
            /// Its token is passed to WaitToReadAsync, so cancelling it makes the wait throw and
            /// ends the loop.
            /// </summary>
            internal ST.CancellationTokenSource cts;
            internal STT.Task processingTask;
            internal FSharpValueOption<Tuple<StructureUpdate, long>> pendingUpdate;

            internal bool[] isBufferReserved;
            internal List<int>[] encodingBuffers;
            internal Stack<(int, int, byte)> depthFirstStack;
            internal int[] indexSortBuffer;
            internal int[] intSortBuffer;
            internal string[] stringSortBuffer;
            /// <summary>
            /// The filter helpers index their input arrays up to boolFilterBuffer.Length, so those
            /// inputs must be at least that long.
            /// </summary>
            internal bool[] boolFilterBuffer;
            internal byte[] byteFilterMergeBuffer;

            /// <summary>
            /// Released by Dispose.
            /// </summary>
            internal ST.Timer updateTimer;

            /// <summary>
            /// <list type="bullet">
            /// <item> Cannot be cancelled; only <c>StopProcessingRequestsAndClearQueue</c> can stop it. </item>
            /// <item> Cannot be called again unless the task is stopped via <c>StopProcessingRequestsAndClearQueue</c>. </item>
            /// </list>
            /// </summary>
            public void StartProcessingRequests()
            {
                // Only one loop may run at a time; a second call would also replace cts and
                // processingTask.
                if (this.isProcessing)
                    throw new Exception("requests are already being processed");

                if (this.isStopping)
                    throw new Exception("can't call StartProcessingRequests while StopProcessingRequestsAndClearQueue is pending");
        
                this.isProcessing = true;
                // A fresh token source is created on each start, so an earlier, possibly cancelled
                // source is not reused.
                this.cts = new();
                this.processingTask = STT.Task.Run(async () =>
                {
                    // The loop leaves only through an exception: a cancellation thrown from
                    // WaitToReadAsync, or a failure inside UpdateGanttChart, ends the task.
                    while (true)
                    {
                        // Waits until an item is available without consuming it; TryRead below
                        // takes the item.
                        await this.latestRequestChannel.Reader.WaitToReadAsync(this.cts.Token);
                        
                        if (this.latestRequestChannel.Reader.TryRead(out var request))
                        {
                            bool updateImmediately = request.updateImmediately;

                            // updateImmediately decides whether SubmitEncoding is handed over as
                            // the callback or null is passed.
                            UpdateGanttChart(
                                request.dataset,
                                this.wbsUnificationTree,
                                this.unifiedSchedule,
                                request.simPtr,
                                request.options,
                                submitEncodingFn:
                                    updateImmediately ? this.SubmitEncoding : null);
                        }
                        else
                            throw new Exception("should never fail to read from the channel after 'WaitToReadAsync'");
                    }
                });
            }

            /// <summary>
            /// <para>
            /// Should only be called if <c>StartProcessingRequests</c> was called before and requests are currently being processed. 
            /// Otherwise, an exception wil be thrown.
            /// </para>
            /// <para>
            /// Cannot be called after <c>StopProcessingRequestsAndClearQueue</c> until the pending stop has finished
            /// after calling <c>StartProcessingRequests</c> again. Otherwise, an exception will be thrown.
            /// </para>
            /// </summary>
            public void SubmitRequest(StructureRequest request)
            {
                // Required order: StartProcessingRequests first, then any number of SubmitRequest
                // calls.
                if (!this.isProcessing)
                    throw new Exception("call StartProcessingRequests before SubmitRequest");

                if (this.isStopping)
                    throw new Exception("can't call SubmitRequest while StopProcessingRequestsAndClearQueue is pending");

                // Non-blocking write; a false result is turned into an exception rather than
                // retried.
                if (!this.latestRequestChannel.Writer.TryWrite(request))
                    throw new Exception("should never fail to write a request to channel");
            }
            /// <summary>
            /// Releases the update timer.
            /// </summary>
            void IDisposable.Dispose()
            {
                this.updateTimer.Dispose();
            }

            /// <summary>
            /// Timer callback, where the state object is expected to be the timer itself. Changing
            /// both times to Infinite stops further ticks, so each firing dispatches once until
            /// Change is called again.
            /// </summary>
            internal void updateTimerTick(object timerObj)
            {
                try
                {
                    ST.Timer timer = (ST.Timer)timerObj;
                    timer.Change(ST.Timeout.Infinite, ST.Timeout.Infinite);
                }
                catch (Exception ex)
                {

                }

                // Runs even if stopping the timer failed, because that exception is caught above.
                this.dispatchStructureUpdate.Invoke(null);
            }


            //
            // helper functions
            //
            internal ReadOnlySpan<byte> filterDrivingPath<T>
            (
                ScheduleInputs<T> scheduleInputs, 
                BackwardPassOutput backwardPass
            )
            {
                // Per-activity driving flags and activity inputs, read by the same position as
                // boolFilterBuffer.
                TypedIndexArray<WeakCriticality> weakCks = backwardPass.actWeakCriticality;
                TypedIndexArray<Drarotro.Scheduling.ActivityInputs> actInputs = scheduleInputs.activities;
                
                // The loop overwrites every entry, so no Clear is needed beforehand, unlike in
                // filterFromActivitySet.
                for(int start=0; start < this.boolFilterBuffer.Length; start += 1)
                {
                    // An activity passes only if it is driving and exists (the top bit of
                    // exists_activityConstraint), as in the critical filters.
                    this.boolFilterBuffer[start] =
                        weakCks.rawArrayUnsafe[start * 1].isDriving
                        && (actInputs.rawArrayUnsafe[start * 1].exists_activityConstraint & int.MinValue) != 0;
                }

                // MemoryMarshal.Cast reinterprets the bool array as bytes without copying. The
                // returned span therefore aliases boolFilterBuffer and is overwritten by the next
                // filter call on this instance.
                return System.Runtime.InteropServices.MemoryMarshal.Cast<bool, byte>(this.boolFilterBuffer.AsSpan());

            }

            internal ReadOnlySpan<byte> filterFromActivitySet
            (
                HashSet<int> set
            )
            {
                // Clearing first is required because only the set's members are marked true;
                // otherwise values from an earlier filter would remain. For example, the set {2,
                // 5} yields true only at positions 2 and 5.
                System.Array.Clear(this.boolFilterBuffer);

                // A HashSet holds no duplicates; an index outside the buffer throws
                // IndexOutOfRangeException, and an empty set leaves every entry false.
                foreach(int entityIndexInPart in set)
                {
                    this.boolFilterBuffer[entityIndexInPart] = true;
                }

                return System.Runtime.InteropServices.MemoryMarshal.Cast<bool, byte>(this.boolFilterBuffer.AsSpan());
            }

            internal ReadOnlySpan<byte> filterFromActivityArray
            (
                TypedIndexArray<bool> arr
            )
            {

                // Copies exactly boolFilterBuffer.Length entries, so arr must be at least that
                // long; any extra entries are ignored.
                System.Array.Copy(arr.rawArrayUnsafe, this.boolFilterBuffer, this.boolFilterBuffer.Length);

                // Same aliasing as the other filters: the span is a view of the shared buffer, not
                // a copy.
                return System.Runtime.InteropServices.MemoryMarshal.Cast<bool, byte>(this.boolFilterBuffer.AsSpan());
            }
        }

    }
}
