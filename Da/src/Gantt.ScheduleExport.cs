/*
 * Writes simulated schedules back out as .xer files. Each export step re-reads a snapshot's source
 * file, overlays the simulated progress at one simulation point, and writes the result under a
 * name built from the period number and date. exportSchedules builds the steps for the chosen mode
 * and runs them in order. The steps share a progress dictionary and a linked cancellation source:
 * the first failing step cancels it, so the remaining steps return without writing. ExportVM and
 * BrowseExportPathCommand hold the export folder and options that select these steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Drarotro;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Da.Arrows.Core;
using static Da.ScheduleCaching;
using static Da.Simulation;
using static Da.Customization;

namespace Da;

public static partial class Serialization
{
    public static class Bool
    {
        /// <summary>"true" or "false" (any case); anything else, or no value, is none.</summary>
        public static FSharpValueOption<bool> deserialize(string str) => bool.TryParse(str, out var b) ? FSharpValueOption<bool>.NewValueSome(b) : FSharpValueOption<bool>.ValueNone;
    }
}

public static partial class Gantt
{
    public partial class ExportVM
    {
        /// <summary>
        /// The event and browse command are created before the options, and the result message
        /// starts empty with auto-open on.
        /// </summary>
        public ExportVM(string exportDirectory, ExportMode exportMode, bool exportStartOfPeriod, bool exportHalfStep)
        {
            ev = new FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs>();
            browseCommand = new BrowseExportPathCommand(this);
            (this.exportDirectory, this.exportMode, this.exportStartOfPeriod, this.exportHalfStep) = (exportDirectory, exportMode, exportStartOfPeriod, exportHalfStep);
            (resultMessage, autoOpen) = ("", true);
            init = 1;
        }
    }

    public partial class BrowseExportPathCommand
    {
        internal BrowseExportPathCommand(ExportVM vm) => (this.vm, ev) = (vm, new FSharpEvent<EventHandler, EventArgs>());

        public event EventHandler CanExecuteChanged
        {
            add => ev.Publish.AddHandler(value);
            remove => ev.Publish.RemoveHandler(value);
        }

        /// <summary>
        /// Browsing is disabled while an export runs.
        /// </summary>
        public bool CanExecute(object parameter) => !vm.IsExporting;

        /// <summary>Asks for the export folder and sets it.</summary>
        public void Execute(object parameter)
        {
            // A null export directory opens the dialog at an empty path.
            using var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = vm.ExportDirectory ?? "" };
            // Cancelling the dialog leaves the directory unchanged.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) vm.ExportDirectory = dialog.SelectedPath;
        }
    }

    static FSharpValueOption<ExportError> some(ExportError e) => FSharpValueOption<ExportError>.NewValueSome(e);

    /// <summary>
    /// A minute of int.MaxValue marks an unset time and gives none; any other minute goes through
    /// at to a date, so an unfinished activity's actual finish is written empty.
    /// </summary>
    static FSharpValueOption<DateTime> date(PartitionedDataset partitioned, int minute) =>
        minute < int.MaxValue ? FSharpValueOption<DateTime>.NewValueSome(at(partitioned, minute)) : FSharpValueOption<DateTime>.ValueNone;

    /// <summary>
    /// Writes the schedule at the point as a .xer over its snapshot's file: the snapshot's project
    /// as read from that file, with the data date, each activity's actual dates, remaining
    /// duration and early dates at the point (a finished one's early dates its actual dates, at 100 %).
    /// </summary>
    internal static FSharpValueOption<ExportError> exportScheduleAt(PartitionedDataset partitioned, ScheduleInputsOutputsCache cache, SimulationPtr ptr,
        Types.ScheduleSnapshot snapshot, string path, CancellationToken token)
    {
        var info = snapshot.xerProject;
        var encoding = FSharpValueOption<System.Text.Encoding>.NewValueSome(info.FileEncoding);
        // A missing source file fails here, before any parsing.
        if (!File.Exists(info.ContainingFile)) return some(ExportError.NewScheduleExportFailed(XerOutput.ExportScheduleError.NewFileNotFound(new FileNotFoundException(info.ContainingFile))));
        var projects = XerParser.ParseProjectInfos(encoding, info.ContainingFile);
        // A parse failure or no normal project with the snapshot's XerId leaves project null.
        var project = projects.IsOk ? projects.ResultValue.normalProjects.FirstOrDefault(p => p.XerId == info.XerId) : null;
        // parsed stays default when there is no project; the check below short-circuits on project
        // == null, so it is never read.
        var parsed = project == null ? default : XerParser.ParseSchedule(token, encoding, XerParser.Options.Default, project);
        if (project == null || parsed.IsError)
            return some(ExportError.NewScheduleExportFailed(XerOutput.ExportScheduleError.NewFileInvalidFormat(new InvalidDataException(info.ContainingFile))));
        var s = parsed.ResultValue.Schedule;
        var byXerId = new Dictionary<int, int>();
        // Maps each xer id to its snapshot index, skipping non-existent activities; if an id
        // repeats, the later index wins.
        for (int a = 0; a < snapshot.activityXerIds.rawArrayUnsafe.Length; a++)
            if (snapshot.activityExists.rawArrayUnsafe[a]) byXerId[snapshot.activityXerIds.rawArrayUnsafe[a]] = a;
        // The cached inputs and outputs are disposed when the method returns.
        using var io = cache.getInputsAndOutputs(partitioned.customized, ptr);
        var fwd = io.outputs.forwardPass;
        var activities = s.Activities.rawArrayUnsafe.Select(x =>
        {
            // Activities the snapshot does not hold are written exactly as parsed.
            if (!byXerId.TryGetValue(x.XerId, out var a)) return x;
            var act = io.inputs.activities.rawArrayUnsafe[a];
            // Finished means an actual finish is set. A finished activity gets remaining duration
            // 0, 100 % complete and its actual dates as early dates; an unfinished one keeps its
            // percent and takes the forward pass's remaining early dates.
            bool done = act.actualFinishR < int.MaxValue;
            return new Activity(x.Id, x.XerId, x.Code, x.Name, x.ActivityType, x.CalendarId, x.WbsNodeId, x.Constraint, x.OriginalDuration, done ? 0 : act.rd, done ? 1.0 : x.PhysicalPercentComplete,
                date(partitioned, act.actualStartR), date(partitioned, act.actualFinishR), x.SuspendDate, x.ResumeDate, x.ExpectedFinish, x.ExternalEarlyStart,
                date(partitioned, done ? act.actualStartR : fwd.actRemEarlyStarts.rawArrayUnsafe[a]), date(partitioned, done ? act.actualFinishR : fwd.actRemEarlyFinishes.rawArrayUnsafe[a]));
        }).ToArray();
        var p = s.ProjectInfo;
        // Only the data date and the date after PlannedStart, taken from the forward pass's
        // project finish, change; every other project field is kept as parsed.
        var projectInfo = new ProjectInfo(p.XerId, p.ContainingFile, p.ProjectId, p.ProjectName, p.RootWbsXerId, date(partitioned, io.inputs.dataDate), p.PlannedStart,
            date(partitioned, fwd.projectFinish), p.MustFinishBy, p.DefaultCalendarXerId, p.CriticalPathType, p.IsExternalStub);
        var schedule = new Schedule(projectInfo, s.SchedulingOptions, s.DefaultCalendarId, s.Calendars, s.WbsNodes, new UtilFs.Collections.TypedIndexArray<Activity>(activities),
            s.Relationships, s.ActivitiesWithExternalPredecessors, s.ActivitiesWithExternalSuccessors);
        // The source file is passed to the writer along with the target path.
        var written = XerOutput.exportSchedule(info.FileEncoding, FSharpValueOption<string>.NewValueSome(info.ContainingFile), path, schedule);
        return written.IsError ? some(ExportError.NewScheduleExportFailed(written.ErrorValue)) : FSharpValueOption<ExportError>.ValueNone;
    }

    internal sealed partial class ExportTimelineEventStep
    {
        /// <summary>The schedule at the selected timeline entry, over its period's start snapshot.</summary>
        public override FSharpValueOption<ExportError> Invoke(Unit _)
        {
            // The file is numbered by the 1-based period and dated at the entry's instant minutes
            // after the base date; the period's pre snapshot is the file written over.
            var ptr = TimelineModule.convertToSimPtr(partitioned.simulated.simulations, selectedTimelineEventPtr);
            var path = Path.Combine(directory, getSelectedInstantFileName(selectedTimelineEventPtr.PeriodIdx + 1, baseDate.AddMinutes(selectedTimelineEventPtr.Instant)));
            var result = exportScheduleAt(partitioned, inputsOutpusCache, ptr, ptr.currentSimulation.diff.pre, path, linkedCts.Token);
            // Progress jumps to 100 whether or not the export failed, since this is the only step.
            reportProgressPercent.Invoke(100);
            return result;
        }
    }

    /// <summary>
    /// Shared body of the per-period steps: writes over the period's pre snapshot and records this
    /// step's share of progress.
    /// </summary>
    static FSharpValueOption<ExportError> exportPeriodStep(FSharpFunc<int, Unit> reportProgressPercent, PartitionedDataset partitioned, ScheduleInputsOutputsCache cache,
        string directory, DateTime baseDate, Dictionary<(int, int), double> percentCompleteByKey, double invNumFuncs, CancellationTokenSource linkedCts,
        CustomizedDiff diff, int step, SimulationPtr ptr, string fileName)
    {
        // A step started after an earlier failure or a caller cancel writes nothing and returns
        // none, leaving the runner to see the cancellation.
        if (linkedCts.IsCancellationRequested) return FSharpValueOption<ExportError>.ValueNone;
        var result = exportScheduleAt(partitioned, cache, ptr, diff.pre, Path.Combine(directory, fileName), linkedCts.Token);
        // The lock serializes the write and the sum. Each (period, step) key holds its share, so a
        // step is counted once; with two periods and both options each share is 0.25, and after
        // three steps the sum 0.75 reports 75.
        lock (percentCompleteByKey)
        {
            percentCompleteByKey[(diff.periodId, step)] = invNumFuncs;
            reportProgressPercent.Invoke((int)Math.Round(100 * percentCompleteByKey.Values.Sum()));
        }
        // Cancelling the linked source makes the remaining steps skip their export.
        if (result.IsSome) linkedCts.Cancel();
        return result;
    }

    /// <summary>
    /// First throws when no simulation matches; exportSchedules catches that as an unknown error.
    /// </summary>
    static DiffSimulation simulationOf(PartitionedDataset partitioned, CustomizedDiff diff) =>
        partitioned.simulated.simulations.rawArrayUnsafe.First(s => s.diff == diff);

    internal sealed partial class ExportDiffStep1
    {
        /// <summary>The period's start: its update as it was read.</summary>
        public override FSharpValueOption<ExportError> Invoke(Unit _) =>
            exportPeriodStep(reportProgressPercent, partitioned, inputsOutpusCache, directory, baseDate, percentCompleteByKey, invNumFuncs, linkedCts, diff, 1,
                new SimulationPtr(simulationOf(partitioned, diff), FSharpValueOption<int>.ValueNone, diff.pre.dataDate),
                getStartOfPeriodExportFileName(diff.periodId + 1, baseDate.AddMinutes(diff.pre.dataDate)));
    }

    internal sealed partial class ExportDiffStep2
    {
        /// <summary>The period's half step: its update progressed to the next data date.</summary>
        public override FSharpValueOption<ExportError> Invoke(Unit _)
        {
            // Step 2 uses the simulation's adjustments index at the post data date but still
            // writes over the pre snapshot, under the same period number as step 1.
            var sim = simulationOf(partitioned, diff);
            return exportPeriodStep(reportProgressPercent, partitioned, inputsOutpusCache, directory, baseDate, percentCompleteByKey, invNumFuncs, linkedCts, diff, 2,
                new SimulationPtr(sim, FSharpValueOption<int>.NewValueSome(sim.durations_adjustments_index), diff.post.dataDate),
                getHalfStepFileName(diff.periodId + 1, baseDate.AddMinutes(diff.post.dataDate)));
        }
    }

    internal sealed partial class ExportDiffStep3
    {
        /// <summary>The period's end: the next update's file with the schedule progressed to its data date.</summary>
        public override FSharpValueOption<ExportError> Invoke(Unit _)
        {
            // Unlike steps 1 and 2, this writes over the post snapshot, names the file for the
            // following period (periodId + 2), and reports 100 instead of a share.
            var sim = simulationOf(partitioned, diff);
            var next = new SimulationPtr(sim, FSharpValueOption<int>.NewValueSome(sim.durations_adjustments_index), diff.post.dataDate);
            if (linkedCts.IsCancellationRequested) return FSharpValueOption<ExportError>.ValueNone;
            var result = exportScheduleAt(partitioned, inputsOutpusCache, next, diff.post,
                Path.Combine(directory, getStartOfPeriodExportFileName(diff.periodId + 2, baseDate.AddMinutes(diff.post.dataDate))), linkedCts.Token);
            reportProgressPercent.Invoke(100);
            return result;
        }
    }

    /// <summary>The files the export writes: the selected entry's, or each period's start and half step.</summary>
    internal static string[] exportFileNames(PartitionedDataset partitioned, TimelineEventPtr selected, ExportVM vm)
    {
        // Names must match what the steps write so the overwrite count is right.
        var baseDate = partitioned.unified.schedule.baseDate;
        if (vm.ExportMode.IsSelectedTimelineNode) return new[] { getSelectedInstantFileName(selected.PeriodIdx + 1, baseDate.AddMinutes(selected.Instant)) };
        // Simulations are taken in array order, start before half step for each; a disabled option
        // yields null, filtered out, so three periods with only half steps give three names.
        return partitioned.simulated.simulations.rawArrayUnsafe.SelectMany(s => new[]
        {
            vm.ExportStartOfPeriod ? getStartOfPeriodExportFileName(s.diff.periodId + 1, baseDate.AddMinutes(s.diff.pre.dataDate)) : null,
            vm.ExportHalfStep ? getHalfStepFileName(s.diff.periodId + 1, baseDate.AddMinutes(s.diff.post.dataDate)) : null
        }).Where(f => f != null).ToArray();
    }

    /// <summary>How many of the export's files the directory holds already (none: it could not be scanned).</summary>
    public static FSharpValueOption<int> getNumberOfExportFilesToOverwrite(PartitionedDataset partitioned, TimelineEventPtr selected, ExportVM vm)
    {
        try
        {
            // A directory that does not exist yet holds no files to overwrite.
            if (!Directory.Exists(vm.ExportDirectory)) return FSharpValueOption<int>.NewValueSome(0);
            return FSharpValueOption<int>.NewValueSome(exportFileNames(partitioned, selected, vm).Count(f => File.Exists(Path.Combine(vm.ExportDirectory, f))));
        }
        catch (Exception)
        {
            // Any failure while scanning, such as an invalid path, gives none rather than a count.
            return FSharpValueOption<int>.ValueNone;
        }
    }

    /// <summary>
    /// Exports the Gantt's schedules into the export directory (made if missing): at the selected
    /// timeline entry, or each period's start and/or half step; the first failure stops the rest.
    /// </summary>
    public static Types.Cancellable<FSharpValueOption<ExportError>> exportSchedules(FSharpFunc<int, Unit> reportProgressPercent, PartitionedDataset partitioned,
        TimelineEventPtr selected, ScheduleInputsOutputsCache cache, ExportVM vm, CancellationToken token)
    {
        try
        {
            // Succeeds without change when the directory already exists.
            Directory.CreateDirectory(vm.ExportDirectory);
        }
        catch (Exception)
        {
            return Types.Cancellable<FSharpValueOption<ExportError>>.NewComplete(some(ExportError.CouldNotCreateDirectory));
        }
        // Linking lets either the caller's token or a failing step stop the remaining steps; the
        // source is disposed on every return.
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(token);
        var baseDate = partitioned.unified.schedule.baseDate;
        var steps = new List<FSharpFunc<Unit, FSharpValueOption<ExportError>>>();
        var progress = new Dictionary<(int, int), double>();
        if (vm.ExportMode.IsSelectedTimelineNode)
            steps.Add(new ExportTimelineEventStep(reportProgressPercent, partitioned, selected, cache, vm.ExportDirectory, baseDate, progress, 1.0, linkedCts));
        else
        {
            var sims = partitioned.simulated.simulations.rawArrayUnsafe;
            // Each step's progress share. With four periods and both options it is 1/8; Math.Max
            // avoids dividing by zero when there are no periods or both options are off, in which
            // case no steps are added and the export completes with no error.
            double inv = 1.0 / Math.Max(1, sims.Length * ((vm.ExportStartOfPeriod ? 1 : 0) + (vm.ExportHalfStep ? 1 : 0)));
            foreach (var sim in sims)
            {
                if (vm.ExportStartOfPeriod) steps.Add(new ExportDiffStep1(reportProgressPercent, partitioned, cache, vm.ExportDirectory, baseDate, progress, inv, linkedCts, sim.diff));
                if (vm.ExportHalfStep) steps.Add(new ExportDiffStep2(reportProgressPercent, partitioned, cache, vm.ExportDirectory, baseDate, progress, inv, linkedCts, sim.diff));
            }
        }
        try
        {
            foreach (var step in steps)
            {
                // Steps run one after another, in the order they were added.
                var result = RunExportStep.Instance.Invoke(step);
                // An error is checked before cancellation, because a failing step also cancels the
                // linked source.
                if (result.IsSome) return Types.Cancellable<FSharpValueOption<ExportError>>.NewComplete(result);
                // Only the caller's cancel can reach here, since an error returns first.
                if (linkedCts.IsCancellationRequested) return Types.Cancellable<FSharpValueOption<ExportError>>.Canceled;
            }
        }
        catch (Exception)
        {
            // Any exception thrown by a step is reported as an unknown export error.
            return Types.Cancellable<FSharpValueOption<ExportError>>.NewComplete(some(ExportError.Unknown));
        }
        return Types.Cancellable<FSharpValueOption<ExportError>>.NewComplete(FSharpValueOption<ExportError>.ValueNone);
    }
}
