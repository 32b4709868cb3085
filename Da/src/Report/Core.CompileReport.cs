/*
 * Compiles the report of an analysed dataset from its simulations. For each period, compileReport
 * takes three virtual schedules: the period start, the half step, and the next period's start (or
 * the final snapshot after the last period). It measures the target finish's moves between them in
 * working minutes on the target's calendar and lists the activities whose at complete duration
 * changed. It traces driving paths with drivingActivities and checks the period with
 * validatePeriod. For an activity target only, it sums the work left before it with
 * collectAccelChanges. It then builds the overview charts, reading each chart mode with
 * readSetting and the export dialog with storedExportVM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Da.Shared;
using Drarotro.Scheduling;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using static Da.Arrows.Core;
using static Drarotro.Scheduling.Engine;
using ProcessedCalendar = Drarotro.Scheduling.Calendars.ProcessedCalendar;

namespace Da.Report;

public static partial class Core
{
    /// <summary>The target's finish in a virtual schedule: the target activity's early finish, or the project's finish.</summary>
    internal static int targetFinishOf(BackwardPassTarget target, VirtualScheduleInputsOutputs v) =>
        target is BackwardPassTarget.Activity a ? v.ForwardPass.ActRemEarlyFinishes.rawArrayUnsafe[a.Item] : v.ForwardPass.ProjectFinish;

    /// <summary>
    /// The activities on the driving path to the target in a virtual schedule: from the target (or
    /// the activities finishing with the project) back along the driving relationships.
    /// </summary>
    internal static HashSet<int> drivingActivities(BackwardPassTarget target, VirtualScheduleInputsOutputs v)
    {
        var finishes = v.ForwardPass.ActRemEarlyFinishes.rawArrayUnsafe;
        // The walk starts from the target activity, or from every activity whose early finish
        // equals the project finish; when there is no such activity the set stays empty.
        var stack = new Stack<int>(target is BackwardPassTarget.Activity a ? new[] { a.Item }
            : v.Network.activityIds.Where(u => finishes[u] == v.ForwardPass.ProjectFinish));
        // The seeds are marked first, so a path leading back to one of them does not push it
        // again.
        var driving = new HashSet<int>(stack);
        var relIsDriving = v.BackwardPass.RelIsDriving.rawArrayUnsafe;
        while (stack.Count > 0)
        {
            var succ = stack.Pop();
            foreach (var rel in v.Network.GetPredecessors(succ))
            {
                // Only driving relationships are followed. HashSet.Add returns false for an
                // activity already reached, so each activity is pushed once and the walk ends even
                // where paths join or loop.
                if (relIsDriving[rel.Id] && driving.Add(rel.RelatedActId)) stack.Push(rel.RelatedActId);
            }
        }
        return driving;
    }

    /// <summary>The codes and names of the real activities of a driving path, in the schedule's early start order.</summary>
    internal static PathFragment<string, string>[] drivingPathFragments(Types.UnifiedNetwork network, VirtualScheduleInputsOutputs v, HashSet<int> driving) =>
        driving.Where(u => u < network.numActivities).OrderBy(u => v.ForwardPass.ActRemEarlyStarts.rawArrayUnsafe[u]).ThenBy(u => finishOf(v, u))
            .Select(u => new PathFragment<string, string>(network.activityCodes.rawArrayUnsafe[u], network.activityNames.rawArrayUnsafe[network.activityFirstNames.rawArrayUnsafe[u]])).ToArray();

    /// <summary>
    /// Early finish, used as the tie-breaker after early start when ordering path activities.
    /// </summary>
    static int finishOf(VirtualScheduleInputsOutputs v, int u) => v.ForwardPass.ActRemEarlyFinishes.rawArrayUnsafe[u];

    /// <summary>The calendar of the target's finish in a snapshot: the target activity's, else the project's default.</summary>
    internal static (ProcessedCalendar, Drarotro.TimeConversionFactors) targetCalendar(Types.UnifiedSchedule<ProcessedCalendar> schedule, BackwardPassTarget target, Types.ScheduleSnapshot snapshot)
    {
        var calendars = schedule.calendars;
        // With an activity target, its calendar in this snapshot; otherwise the snapshot's default
        // calendar, or the calendars' dummy when the snapshot has no default.
        var calendarId = target is BackwardPassTarget.Activity a ? snapshot.activityCalendarId.rawArrayUnsafe[a.Item]
            : snapshot.defaultCalendarId.IsSome ? snapshot.defaultCalendarId.Value : calendars.dummyCalendarId;
        // The calendar's version in this snapshot picks both the processed calendar and the
        // conversion factors, so both come from the same version.
        var version = snapshot.calendarVersion.rawArrayUnsafe[calendarId];
        return (calendars.processedCalendars.rawArrayUnsafe[version.processedId], version.conversionFactors);
    }

    /// <summary>
    /// Working minutes carry a sign: a finish moved earlier gives a negative count. For example, if
    /// the calendar counts 120 working minutes between to and from, the result is -120.
    /// </summary>
    static int signedWorkingMinutes(ProcessedCalendar calendar, int from, int to) =>
        from <= to ? calendar.GetWorkingMinutesBetween(from, to) : -calendar.GetWorkingMinutesBetween(to, from);

    /// <summary>
    /// A period's changes of the work left before the target activity (working minutes): what
    /// progress added and took away by the half step, then the revisions by the period's end; each
    /// activity's change too into the arrays given.
    /// </summary>
    internal static (long, long, long, long) collectAccelChanges(PartitionedDataset partitioned, ScheduleCaching.ScheduleInputsOutputsCache inputsOutputsCache, int p,
        long[] progressByActivity, long[] revisionByActivity)
    {
        var sim = partitioned.simulated.simulations.rawArrayUnsafe[p];
        // This is -1 when the period streamed no irregular actuals.
        var lastEvent = sim.streamedIrregularActuals.rawArrayUnsafe.Length - 1;
        // The half step is the pre snapshot's data date with no event when no events were
        // streamed, else the last event at its end instant; using disposes what the cache returns
        // when the method ends.
        using var halfStepIO = inputsOutputsCache.getInputsAndOutputs(partitioned.customized, lastEvent < 0
            ? new Simulation.SimulationPtr(sim, FSharpValueOption<int>.ValueNone, sim.diff.pre.dataDate)
            : new Simulation.SimulationPtr(sim, FSharpValueOption<int>.NewValueSome(lastEvent), sim.streamedIrregularActuals.rawArrayUnsafe[lastEvent].end_instant));
        // One set is handed to both collections, progress first, so the revision pass gets the set
        // as the progress pass left it.
        var traversed = new HashSet<int>();
        // Reference cells let the callees add into the four totals.
        var (up, down, rUp, rDown) = (new FSharpRef<long>(0), new FSharpRef<long>(0), new FSharpRef<long>(0), new FSharpRef<long>(0));
        // The cast throws unless the target is an activity; compileReport and fillCumAccelDetail
        // check that before calling.
        var targetId = FSharpValueOption<int>.NewValueSome(((BackwardPassTarget.Activity)partitioned.simulated.simulationParameters.backwardPassTarget).Item);
        // Progress runs from the pre snapshot to the half step, and the revisions from the half
        // step to the post snapshot; compileReport passes null for the per-activity arrays.
        collectProgressChanges(targetId, partitioned.unified.schedule, sim.diff.pre, halfStepIO, traversed, up, down, progressByActivity, null);
        collectRevisionChanges(targetId, partitioned.unified.schedule, halfStepIO, sim.diff.post, traversed, rUp, rDown, revisionByActivity, null);
        return (up.contents, down.contents, rUp.contents, rDown.contents);
    }

    /// <summary>A chart mode as the user last chose it (a global setting, as the update*Mode functions write it).</summary>
    static T readSetting<T>(Types.DatabaseMetadata database, string key, T fallback) where T : struct, Enum
    {
        var stored = Database.tryReadGlobalSetting(database, key);
        // A missing value, or one that does not parse as T, gives the fallback.
        return stored.IsSome && Enum.TryParse<T>(stored.Value, out var mode) ? mode : fallback;
    }

    /// <summary>
    /// The report of an analysed dataset: for each period its dates, the target finish at its start,
    /// half step and end, the impacts of progress and revisions on it (working days on the target's
    /// calendar), the activities whose at complete duration progress changed (impactful where they
    /// lie on the driving path), the revisions, the driving paths; and the overview: the checks of
    /// each period, the target finish chart, each period's changes of the work left before the
    /// target and each snapshot's work left.
    /// </summary>
    public static ReportData compileReport(Types.DatabaseMetadata database, ScheduleCaching.ScheduleInputsOutputsCache inputsOutputsCache, Guid datasetId,
        int[] scheduleEndMilestoneIds, int snapshotCount, FSharpValueOption<ReportDataVM> vm, PartitionedDataset partitioned)
    {
        var simulated = partitioned.simulated;
        var schedule = partitioned.unified.schedule;
        var network = schedule.network;
        var baseDate = schedule.baseDate;
        var target = simulated.simulationParameters.backwardPassTarget;
        var sims = simulated.simulations.rawArrayUnsafe;
        // A given view model is reused; otherwise a new one gets its own PropertyChanged event.
        var reportVM = vm.IsSome ? vm.Value : new ReportDataVM { ev = new Microsoft.FSharp.Control.FSharpEvent<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>() };
        // Engine instants are minutes after the schedule's base date.
        DateTime at(int minutes) => baseDate.AddMinutes(minutes);
        // The target's label: the target activity, or the schedule end milestone that finishes last.
        var finalFinishes = simulated.finalSnapshotVirtualInputsAndOutputs.ForwardPass.ActRemEarlyFinishes.rawArrayUnsafe;
        // Without an activity target, the label is the code of the end milestone that finishes
        // latest in the final snapshot (the first such on a tie, as MaxBy picks); there is no
        // label when there are no milestones.
        var targetActivity = target is BackwardPassTarget.Activity ta ? FSharpValueOption<string>.NewValueSome(network.activityCodes.rawArrayUnsafe[ta.Item])
            : scheduleEndMilestoneIds.Length > 0 ? FSharpValueOption<string>.NewValueSome(network.activityCodes.rawArrayUnsafe[scheduleEndMilestoneIds.MaxBy(m => finalFinishes[m])])
            : FSharpValueOption<string>.ValueNone;
        var threshold = simulated.simulationParameters.giu;
        // giu is read as minutes: for example, 90 shows as 1.5 hrs, and zero or less gives no
        // label.
        var nearCritical = threshold > 0 ? FSharpValueOption<string>.NewValueSome($"{threshold / 60.0:0.#} hrs") : FSharpValueOption<string>.ValueNone;

        var periods = new PeriodData[sims.Length];
        var validation = new PeriodValidationErrors[sims.Length];
        var intervals = new ProjectFinishIntervalValue[sims.Length];
        // Per-period totals for the cumulative acceleration chart; they stay zero without an
        // activity target.
        var (progressUp, progressDown, revisionUp, revisionDown) = (new long[sims.Length], new long[sims.Length], new long[sims.Length], new long[sims.Length]);
        for (var p = 0; p < sims.Length; p++)
        {
            var sim = sims[p];
            var diff = sim.diff;
            var virtualIO = simulated.virtualInputsAndOutputs.rawArrayUnsafe[p];
            var (start, half) = (virtualIO.periodStart, virtualIO.halfStep);
            // The period ends where the next one starts; the last period ends at the final
            // snapshot.
            var finish = p + 1 < sims.Length ? simulated.virtualInputsAndOutputs.rawArrayUnsafe[p + 1].periodStart : simulated.finalSnapshotVirtualInputsAndOutputs;
            var (finishAtStart, finishAtHalfStep, finishAtFinish) = (targetFinishOf(target, start), targetFinishOf(target, half), targetFinishOf(target, finish));
            // The calendar at the period's start measures all three moves, whichever calendar
            // applies later.
            var (calendar, conv) = targetCalendar(schedule, target, diff.pre);
            // For example, 8 hours a day gives 480 minutes.
            var dayMinutes = conv.HoursPerDay * 60d;
            // Progress is the move from start to half step, and revisions the move from half step
            // to end; for example, 960 working minutes earlier on an 8 hour calendar is -2 days.
            var progressMinutes = signedWorkingMinutes(calendar, finishAtStart, finishAtHalfStep);
            var revisionMinutes = signedWorkingMinutes(calendar, finishAtHalfStep, finishAtFinish);

            // Activities whose at complete duration changed by the half step; a gain counts where it
            // lay on the period start's driving path, a delay also where it lies on the half step's
            // (one that finished late is past the data date there, off any path).
            var (drivingAtStart, drivingAtHalfStep) = (drivingActivities(target, start), drivingActivities(target, half));
            var entries = new List<ProgressTableEntry>();
            var revisedActivities = 0;
            bool actualAdjustments = false, remDurationIncreases = false;
            for (var act = 0; act < network.numActivities; act++)
            {
                // Activities missing from either snapshot are left out of the table and of the
                // counts.
                if (!diff.pre.activityExists.rawArrayUnsafe[act] || !diff.post.activityExists.rawArrayUnsafe[act]) continue;
                var before = Export.Revisions.computeAtCompleteDuration(start.DataDate, start.Activities[act], start.Calendars);
                var after = Export.Revisions.computeAtCompleteDuration(half.DataDate, half.Activities[act], half.Calendars);
                var (halfAct, finishAct) = (half.Activities[act], finish.Activities[act]);
                // Revised means a changed calendar or type, changed actual dates, or, for an
                // activity unfinished in both (int.MaxValue marks no actual finish), a changed
                // remaining duration.
                var revised = diff.pre.activityCalendarId.rawArrayUnsafe[act] != diff.post.activityCalendarId.rawArrayUnsafe[act]
                    || diff.pre.activityType.rawArrayUnsafe[act] != diff.post.activityType.rawArrayUnsafe[act]
                    || halfAct.actualStartR != finishAct.actualStartR || halfAct.actualFinishR != finishAct.actualFinishR
                    || (halfAct.actualFinishR == int.MaxValue && finishAct.actualFinishR == int.MaxValue && halfAct.rd != finishAct.rd);
                if (revised) revisedActivities++;
                actualAdjustments |= halfAct.actualStartR != finishAct.actualStartR || halfAct.actualFinishR != finishAct.actualFinishR;
                // The revision counts come before this skip, so an activity whose at complete
                // duration did not change still counts as revised.
                if (before == after) continue;
                remDurationIncreases |= halfAct.rd > start.Activities[act].rd;
                // && binds tighter than ||: any change on the start path counts, while on the half
                // step's path only an increase counts.
                var impactful = drivingAtStart.Contains(act) || after > before && drivingAtHalfStep.Contains(act);
                // Work days use the activity's own calendar at the period's start; for example, a
                // 960 minute change at 8 hours a day is 2.0.
                var actConv = diff.pre.calendarVersion.rawArrayUnsafe[diff.pre.activityCalendarId.rawArrayUnsafe[act]].conversionFactors;
                var stats = new TimelineAggregation.ActivityProgressStats(act, before, after, impactful);
                var timeline = new ActivityTimelineData(at(start.ForwardPass.ActRemEarlyStarts.rawArrayUnsafe[act]), at(finishOf(start, act)),
                    at(half.ForwardPass.ActRemEarlyStarts.rawArrayUnsafe[act]), at(finishOf(half, act)));
                // The name comes from the post snapshot's name index into the network's names.
                entries.Add(new ProgressTableEntry(impactful, act, network.activityCodes.rawArrayUnsafe[act], network.activityNames.rawArrayUnsafe[diff.post.activityName.rawArrayUnsafe[act]],
                    (after - before) / (actConv.HoursPerDay * 60d), stats, timeline, FSharpValueOption<string>.ValueNone, reportVM));
            }
            // Impactful rows come first, then the largest changes either way, then rows ordered by
            // code.
            var table = entries.OrderByDescending(e => e.isImpactful).ThenByDescending(e => Math.Abs(e.workDays)).ThenBy(e => e.code).ToArray();
            // Structure changes across the period's schedule revisions; these are added to the
            // revised activities in the period's revision count.
            var numStructureRevisions = sim.scheduleRevisions.Sum(r => r.Item2.changes.Length);

            // The period root's node must be a TimelinePeriod, or the cast throws.
            var periodRoot = ((TimelineNodeType.TimelinePeriod)partitioned.timeline.periodRoots.rawArrayUnsafe[p].NodeType).item.stats;
            var progressSummary = new PushPullSummary(periodRoot.pushed, periodRoot.pulled, periodRoot.pushed - periodRoot.pulled);
            var revisionSummary = new PushPullSummary(periodRoot.revisionPushed, periodRoot.revisionPulled, periodRoot.revisionPushed - periodRoot.revisionPulled);
            var netSummary = new PushPullSummary(periodRoot.pushed + periodRoot.revisionPushed, periodRoot.pulled + periodRoot.revisionPulled, periodRoot.net);
            // The largest push or pull in whole 1440 minute days, at least 1; its inverse scales
            // the summary bars, so for example 2880 minutes gives 2 and a scale of 0.5.
            var largest = Math.Max(1, new[] { periodRoot.pushed, periodRoot.pulled, periodRoot.revisionPushed, periodRoot.revisionPulled }.Max() / 1440d);

            PeriodSummaryDrivingPathsInfo pathsInfo(VirtualScheduleInputsOutputs v, HashSet<int> driving, bool useBeforeNames)
            {
                var fragments = drivingPathFragments(network, v, driving);
                // A driving path is reported as one path, or as none when it has no real
                // activities.
                return new PeriodSummaryDrivingPathsInfo(useBeforeNames, fragments.Length > 0 ? 1 : 0, fragments.Length > 0 ? new[] { fragments } : System.Array.Empty<PathFragment<string, string>[]>(),
                    NumPaths.NewNum(fragments.Length > 0 ? 1 : 0));
            }
            DrivingPathInfo pathInfo(string id, VirtualScheduleInputsOutputs v, HashSet<int> driving, bool useBeforeNames, bool orderDiffers)
            {
                // Ids from numActivities up are left out, as drivingPathFragments does; each
                // activity is flagged when it is missing before or after the period.
                var acts = driving.Where(u => u < network.numActivities).OrderBy(u => v.ForwardPass.ActRemEarlyStarts.rawArrayUnsafe[u]).ThenBy(u => finishOf(v, u))
                    .Select(u => new DrivingPathActInfo(u, !diff.pre.activityExists.rawArrayUnsafe[u], !diff.post.activityExists.rawArrayUnsafe[u])).ToArray();
                return new DrivingPathInfo(id, at(v.DataDate), at(targetFinishOf(target, v)), FSharpValueOption<int>.ValueNone, FSharpValueOption<int>.ValueNone,
                    v.DataDate, targetFinishOf(target, v), useBeforeNames, acts, orderDiffers, false);
            }
            var startPath = pathInfo($"P{p + 1} start", start, drivingAtStart, true, false);
            // orderDiffers is true when the half step's real driving activities, ordered the same
            // way, differ from the start path's.
            var halfStepPath = pathInfo($"P{p + 1} half step", half, drivingAtHalfStep, true,
                !startPath.acts.Select(a => a.act).SequenceEqual(drivingAtHalfStep.Where(u => u < network.numActivities).OrderBy(u => half.ForwardPass.ActRemEarlyStarts.rawArrayUnsafe[u]).ThenBy(u => finishOf(half, u))));

            periods[p] = new PeriodData(p, p + 1, at(diff.pre.dataDate), at(diff.post.dataDate), DiffDateRange(baseDate, p, diff), targetActivity, nearCritical,
                progressSummary, revisionSummary, netSummary, 1.0 / largest, progressMinutes / dayMinutes, revisionMinutes / dayMinutes, (progressMinutes + revisionMinutes) / dayMinutes,
                at(finishAtStart), at(finishAtHalfStep), at(finishAtFinish), numStructureRevisions + revisedActivities, table, table.Select(e => e.actId).ToArray(),
                table.Select((e, i) => new FullProgressTableEntry(i, Math.Max(0d, e.workDays), e.stats)).ToArray(), actualAdjustments, remDurationIncreases,
                remDurationIncreases && simulated.simulationParameters.ActivityProgressMode != ActivityProgressMode.AllChanges,
                new PeriodSummaryDrivingPaths(pathsInfo(start, drivingAtStart, true), pathsInfo(half, drivingAtHalfStep, true)), new[] { startPath, halfStepPath },
                new ImpactChartData(table.Select(e => e.code).ToArray(), table.Select(e => e.workDays).ToArray()), reportVM);

            validation[p] = validatePeriod(partitioned, baseDate, targetActivity, p, sim, periodRoot, finishAtStart, finishAtFinish, start, finish);
            // Whole days for the finish chart: Math.Round rounds a half to the even day, so 2.5
            // becomes 2.
            var progressDays = (int)Math.Round(progressMinutes / dayMinutes);
            var revisionDays = (int)Math.Round(revisionMinutes / dayMinutes);
            // Positive day counts go to the first delta and negative ones, negated, to the second;
            // for example, progress -3 and revisions 2 give (0, 2) and (3, 0).
            intervals[p] = new ProjectFinishIntervalValue(p + 1, at(diff.pre.dataDate), at(diff.post.dataDate), at(finishAtStart), at(finishAtFinish),
                new ChartDelta(Math.Max(0, progressDays), Math.Max(0, revisionDays)), new ChartDelta(Math.Max(0, -progressDays), Math.Max(0, -revisionDays)));

            // The work left before the target: what progress and the revisions added and took away.
            if (target is BackwardPassTarget.Activity)
                (progressUp[p], progressDown[p], revisionUp[p], revisionDown[p]) = collectAccelChanges(partitioned, inputsOutputsCache, p, null, null);
        }

        // Each snapshot's work left on the incomplete activities leading to the target.
        var snapshots = sims.Select(s => s.diff.pre).Append(sims[^1].diff.post).ToArray();
        // With an activity target, onlyIncompleteActivities sums the work left toward it;
        // otherwise the remaining durations of existing activities without an actual finish are
        // added up.
        var remaining = snapshots.Select(snap =>
        {
            var total = new FSharpRef<long>(0);
            if (target is BackwardPassTarget.Activity a)
                onlyIncompleteActivities(FSharpValueOption<int>.NewValueSome(a.Item), schedule, snap, snap.activityExists, snap.activityRemainingDuration, total, null);
            else
                for (var act = 0; act < network.numActivities; act++)
                    if (snap.activityExists.rawArrayUnsafe[act] && snap.activityActualFinish.rawArrayUnsafe[act] == int.MaxValue) total.contents += snap.activityRemainingDuration.rawArrayUnsafe[act];
            return total.contents;
        }).ToArray();

        var dataDates = snapshots.Select(s => at(s.dataDate)).ToArray();
        // There is also one finish per snapshot, aligned with dataDates: each period start's, then
        // the final snapshot's.
        var targetFinishes = simulated.virtualInputsAndOutputs.rawArrayUnsafe.Select(v => at(targetFinishOf(target, v.periodStart)))
            .Append(at(targetFinishOf(target, simulated.finalSnapshotVirtualInputsAndOutputs))).ToArray();
        // The label is empty when there is no target activity; the flag is set for a project
        // finish target.
        var finishChart = new ProjectFinishChartData(targetActivity.IsSome ? targetActivity.Value : "", target is not BackwardPassTarget.Activity, dataDates, targetFinishes, new ProjectFinishSeries(intervals));
        // Modes never stored, or unparseable, default to the current series and the data date
        // axis; the acceleration chart defaults to the cumulative series.
        var seriesMode = readSetting(database, ReportProjectFinishChartSeriesMode, CurCumChartSeriesMode.Current);
        var axisMode = readSetting(database, ReportProjectFinishChartXAxisMode, CurCumChartXAxisMode.DataDate);
        // ?. makes a missing array count as none; the .xer check count covers each period's start
        // dates and the last period's finish dates, one per snapshot.
        var overview = new ProjectOverviewData(snapshots[0].xerProject.ProjectName, new TypedIndexArray<PeriodValidationErrors>(validation),
            finishChart, seriesMode, axisMode,
            new CumAccelerationChartData(progressUp, progressDown, revisionUp, revisionDown),
            readSetting(database, ReportCumAccelChartSeriesMode, CurCumChartSeriesMode.Cumulative), readSetting(database, ReportCumAccelChartXAxisMode, CurCumChartXAxisMode.DataDate),
            new ProjectRemDurChartData(dataDates, remaining),
            readSetting(database, ReportProjectRemDurChartSeriesMode, CurCumChartSeriesMode.Current), readSetting(database, ReportProjectRemDurChartXAxisMode, CurCumChartXAxisMode.DataDate),
            snapshotCount, snapshots.Sum(s => s.migratedResourceDependentActivities?.Length ?? 0), snapshots.Count(s => s.migratedResourceDependentActivities?.Length > 0),
            snapshots.Sum(s => s.alignedActivities?.Length ?? 0), snapshots.Count(s => s.alignedActivities?.Length > 0),
            validation.Select(v => v.periodStartXerDates).Append(validation[^1].periodFinishXerDates).Count(v => v.IsSome),
            validation.Count(v => v.numErrors > 0));
        // The report opens on the overview at the first table of contents entry and the first
        // period, with no subsections or timeline adjustments stored.
        return new ReportData(overview, new TypedIndexArray<PeriodData>(periods), 0, ReportSection.Overview, MapModule.Empty<int, int>(),
            MapModule.Empty<int, ValueTuple<ActivityTimelineTransform, TimescaleRange>>(), reportVM, storedExportVM(database, datasetId), 0, 0);
    }

    /// <summary>The export dialog as the dataset's last export left it (storeExportSettings), else one workbook, with nothing included.</summary>
    static ExportVM storedExportVM(Types.DatabaseMetadata database, Guid datasetId)
    {
        // A missing dataset setting reads as an empty string, so paths and prefix start blank.
        string read(string key) => Database.tryReadDatasetSetting(database, datasetId, key) is var v && v.IsSome ? v.Value : "";
        // A flag falls back to its default when it is missing or when Serialization.Bool cannot
        // read it.
        bool setting(string key, bool byDefault) => Serialization.Bool.deserialize(read(key)) is var v && v.IsSome ? v.Value : byDefault;
        return new ExportVM
        {
            IsInConsolidatedMode = setting(ReportDatasetLastSuccessfulExportWasConsolidated, true), EnableMacros = setting(ReportDatasetLastSuccessfulExportHadMacrosEnabled, false),
            ConsolidatedPath = read(ReportDatasetLastSuccessfulExportPath), SeparatedDirectory = read(ReportDatasetLastSuccessfulExportDirectory),
            UseExportPrefix = setting(ReportDatasetLastSuccessfulExportUsedExportPrefix, false), ExportPrefix = read(ReportDatasetLastSuccessfulExportPrefix),
            IncludeIntermediateLPs = setting(ReportDatasetLastSuccessfulExportIncludedIntermediateLongestPaths, false),
            IncludeProjectOverviewRevisions = setting(ReportDatasetLastSuccessfulExportIncludedProjectOverviewRevisions, false),
            IncludeProjectOverviewLPs = setting(ReportDatasetLastSuccessfulExportIncludedProjectOverviewLongestPaths, false)
        };
    }

    /// <summary>
    /// A period's checks: its snapshots' project finish against their .xer files', and its
    /// impacts against its target finish's move.
    /// </summary>
    internal static PeriodValidationErrors validatePeriod(PartitionedDataset partitioned, DateTime baseDate, FSharpValueOption<string> targetActivity, int p,
        Simulation.DiffSimulation sim, TargetFinishStats stats, int finishAtStart, int finishAtFinish, VirtualScheduleInputsOutputs start, VirtualScheduleInputsOutputs finish)
    {
        // A mismatch is reported only when the .xer file gave a project finish that differs from
        // the computed one.
        FSharpValueOption<XerDateValidationError> xerDates(Types.ScheduleSnapshot snap, VirtualScheduleInputsOutputs v) =>
            snap.xerProjectFinish.IsSome && snap.xerProjectFinish.Value != v.ForwardPass.ProjectFinish
                ? FSharpValueOption<XerDateValidationError>.NewValueSome(new XerDateValidationError(FSharpValueOption<DateTime>.NewValueSome(baseDate.AddMinutes(snap.xerProjectFinish.Value)),
                    baseDate.AddMinutes(v.ForwardPass.ProjectFinish), System.Array.Empty<MismatchingActivity>(), 0, FSharpValueOption<DateTime>.ValueNone, baseDate.AddMinutes(v.ForwardPass.ProjectFinish), false, false))
                : FSharpValueOption<XerDateValidationError>.ValueNone;
        var (startDates, finishDates) = (xerDates(sim.diff.pre, start), xerDates(sim.diff.post, finish));
        // The period must start where the previous one ended by the timeline: for example, a
        // previous initial target finish of 1000 plus its net of 60 must equal 1060. The first
        // period always passes.
        var startMatchesPrevFinish = p == 0 || partitioned.simulated.simulations.rawArrayUnsafe[p - 1].initialTargetFinish
            + ((TimelineNodeType.TimelinePeriod)partitioned.timeline.periodRoots.rawArrayUnsafe[p - 1].NodeType).item.stats.net == sim.initialTargetFinish;
        // The net must carry the initial target finish to the end finish, or else be zero with the
        // finish unchanged.
        var netAgreesWithDates = sim.initialTargetFinish + stats.net == finishAtFinish || stats.net == 0 && finishAtStart == finishAtFinish;
        // The error holds the part of the finish's move that the net does not explain:
        // finishAtFinish - finishAtStart - net.
        var impact = startMatchesPrevFinish && netAgreesWithDates ? FSharpValueOption<ImpactValidationError>.ValueNone
            : FSharpValueOption<ImpactValidationError>.NewValueSome(new ImpactValidationError(finishAtFinish - finishAtStart - stats.net,
                dateValidationMessage(partitioned, baseDate, targetActivity, p, sim, stats, finishAtStart, finishAtFinish, 0,
                    sim.diff.pre.xerProjectFinish, sim.diff.post.xerProjectFinish, startMatchesPrevFinish, startDates.IsNone, finishDates.IsNone, netAgreesWithDates, null)));
        // There are at most three errors: the impact check and the two .xer checks.
        var count = (impact.IsSome ? 1 : 0) + (startDates.IsSome ? 1 : 0) + (finishDates.IsSome ? 1 : 0);
        // The first two impact slots and the alignment check stay empty here.
        return new PeriodValidationErrors(FSharpValueOption<ImpactValidationError>.ValueNone, FSharpValueOption<ImpactValidationError>.ValueNone, impact,
            startDates, finishDates, FSharpValueOption<DateAligmentValidationError>.ValueNone, count);
    }
}
