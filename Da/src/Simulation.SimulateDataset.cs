using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;
using Drarotro.Scheduling;
using UtilFs.Collections;
using static Drarotro.Scheduling.Engine;

namespace Da;

public static partial class Simulation
{
    /// <summary>
    /// The simulation step: one DiffSimulation per period. A period's simulation starts from the
    /// engine inputs of its first snapshot (pre) and moves the data date to the next one's
    /// (post), replaying what the next update reports. Its events, in time order, each with the
    /// change of the target finish it brought (amount):
    /// 0, at pre's data date: the irregular actuals before the period (PastActuals);
    /// 1: the forward pass turns to SDA; then, while time runs, Recovery events (early actuals,
    /// out-of-band progress; processIntervalFinish) and engine events (the target finish moved
    /// as the data date ran over an interval);
    /// then at post's data date: the forward pass back to P6, the irregular actuals after the
    /// period (FutureActuals, the grouped actuals), the duration adjustments that bring the
    /// remaining durations to post's, and the schedule revision (suspend/resume and constraint
    /// changes, with the structure changes that the inputs, kept to pre's network, do not take).
    /// Time advances interval by interval; an interval ends at the next midnight (a day's end,
    /// when out-of-band progress applies), reported actual, stall or synthetic actual, or at
    /// post's data date. Over an interval the remaining duration of a running activity falls
    /// either by a minute per working minute down to post's (the consumption schedule) or, under
    /// a spreading progress mode, at its own rate at each day's end (out-of-band). The playback
    /// (playBackSimulation) rebuilds the inputs at any event and instant from what is recorded:
    /// consumption and out-of-band changes up to the instant, the actual dates set by then (hot
    /// ones, early ones), the fixed events' changes by index; at the last event they hold post's
    /// actual dates and remaining durations for the activities the two share.
    /// </summary>
    public static TypedIndexArray<DiffSimulation> simulateDataset(CancellationToken token, FSharpFunc<int, Unit> reportPercent, SimulationParameters parameters, ScheduleCaching.CustomizedDataset dataset)
    {
        reportPercent.Invoke(0);
        var cache = new ScheduleCaching.ScheduleInputsOutputsCache(dataset.unified.schedule, 1, 1, 1);
        var diffs = dataset.diffs.rawArrayUnsafe;
        var simulations = new DiffSimulation[diffs.Length];
        for (var p = 0; p < diffs.Length; p++)
        {
            simulations[p] = new PeriodSimulation(parameters, dataset, cache, diffs[p]).Run(token);
            reportPercent.Invoke((p + 1) * 100 / diffs.Length);
        }
        reportPercent.Invoke(100);
        return new TypedIndexArray<DiffSimulation>(simulations);
    }

    /// <summary>The working state of one period's simulation.</summary>
    sealed class PeriodSimulation
    {
        readonly SimulationParameters parameters;
        readonly ScheduleCaching.CustomizedDataset dataset;
        readonly ScheduleCaching.ScheduleInputsOutputsCache cache;
        readonly Customization.CustomizedDiff diff;
        readonly ScheduleInputs<Types.UnifiedCalendarVersion> inputs;
        readonly ActivityInputs[] acts;
        readonly ScheduleCalculationOutputs outputs;
        readonly FSharpRef<BackwardPassOutput> bwdA, bwdB;
        readonly FSharpFunc<ForwardPassOutput, int> getTargetFinish;
        readonly FSharpRef<int> maxProjectFinish = new(int.MinValue), currTargetFinish = new(0), currDrivingPaths = new(0), currDrivingPathsFirstEvtIdx = new(-1);
        readonly List<SimulationEvent> events = new();
        readonly List<int[]> drivingPaths = new();
        readonly List<DrivingPathsInterval> drivingPathsSequence = new();
        readonly Dictionary<int, int> stall = new(), normalFinishes = new(), dailyTotal = new(), dailyOutOfSequence = new();
        readonly Dictionary<int, ActProgressInfo> progressInfos = new();
        readonly List<ActualChange> hotStarts = new(), hotFinishes = new(), earlyStarts = new(), earlyFinishes = new();
        readonly List<DurationConsumption> consumption = new();
        readonly List<OutOfBandDurationConsumptionInstant> outOfBand = new();
        readonly List<StableOnFinishMinuteSwitchback> switchbacks = new();
        /// <summary>Activities the next update deletes, given synthetic actuals.</summary>
        readonly HashSet<int> synthetic = new();
        readonly int dd0, dd1;

        internal PeriodSimulation(SimulationParameters parameters, ScheduleCaching.CustomizedDataset dataset, ScheduleCaching.ScheduleInputsOutputsCache cache, Customization.CustomizedDiff diff)
        {
            (this.parameters, this.dataset, this.cache, this.diff) = (parameters, dataset, cache, diff);
            (dd0, dd1) = (diff.pre.dataDate, diff.post.dataDate);
            inputs = cache.createInputsAtPeriodStart(dataset, diff.periodId);
            acts = inputs.activities.rawArrayUnsafe;
            outputs = createScheduleOutputs(acts.Length, inputs.lags.rawArrayUnsafe.Length);
            bwdA = new(outputs.backwardPass);
            bwdB = new(createScheduleOutputs(acts.Length, inputs.lags.rawArrayUnsafe.Length).backwardPass);
            getTargetFinish = parameters.backwardPassTarget is BackwardPassTarget.Activity target
                ? FuncConvert.FromFunc<ForwardPassOutput, int>(f => f.actRemEarlyFinishes.rawArrayUnsafe[target.Item])
                : FuncConvert.FromFunc<ForwardPassOutput, int>(f => f.projectFinish);
        }

        bool exists(int a) => (acts[a].exists_activityConstraint & int.MinValue) != 0;
        bool running(int a) => exists(a) && acts[a].actualStartR != int.MaxValue && acts[a].actualFinishR == int.MaxValue;
        int minRemaining(int a) => stall.TryGetValue(a, out var min) ? min : 0;
        Calendars.ProcessedCalendar calendarOf(int a) => inputs.calendars.rawArrayUnsafe[acts[a].calendarId];

        /// <summary>Both passes; bwdA then holds the new backward pass and bwdB the one before.</summary>
        void calculate()
        {
            forwardPass(inputs, outputs.buffers, outputs.forwardPass, false);
            backwardPass(parameters.backwardPassTarget, inputs, outputs.buffers, Impulse.None, ImpulseDataModule.empty, outputs.forwardPass, bwdB.contents);
            updateMaxProjectFinish(maxProjectFinish, outputs.forwardPass);
            (bwdA.contents, bwdB.contents) = (bwdB.contents, bwdA.contents);
        }

        /// <summary>Records an event after a calculation (unless optional and neither the target finish nor the driving paths moved).</summary>
        void record(int go, int end, SimulationEventDetail detail, bool optional = false)
        {
            var targetFinish = getTargetFinish.Invoke(outputs.forwardPass);
            var pathsMoved = !areDrivingPathsEquivalent(bwdB.contents, bwdA.contents, inputs);
            if (optional && !pathsMoved && targetFinish == currTargetFinish.contents) return;
            events.Add(new SimulationEvent(events.Count, go, end, targetFinish - currTargetFinish.contents, detail));
            currTargetFinish.contents = targetFinish;
            if (pathsMoved)
            {
                var newPaths = getDrivingPaths(inputs, bwdA.contents);
                var id = tryGetCachedDrivingPathsId(drivingPaths, newPaths, inputs);
                if (id.IsNone) drivingPaths.Add(newPaths);
                drivingPathsSequence.Add(createDrivingPathsInterval(currDrivingPaths.contents, currDrivingPathsFirstEvtIdx.contents, events.Count - 2));
                currDrivingPaths.contents = id.IsSome ? id.Value : drivingPaths.Count - 1;
                currDrivingPathsFirstEvtIdx.contents = events.Count - 1;
            }
        }

        /// <summary>The irregular actuals of the phase that the parameters take as progress, on activities of the inputs.</summary>
        IrregularActuals irregularActuals(IrregularActualsPhase phase, ActivityIrregularStartEvent[] starts, ActivityIrregularFinishEvent[] finishes)
        {
            var take = parameters.TreatIrregularActualsAsProgress;
            return new IrregularActuals(phase,
                starts.Where(e => take && exists(e.activity)).Select(e => new IrregularActualStart(new ActualChange(e.toDate, e.activity))).ToArray(),
                finishes.Where(e => take && exists(e.activity)).Select(e => new IrregularActualFinish(new ActualChange(e.toDate, e.activity))).ToArray());
        }

        internal DiffSimulation Run(CancellationToken token)
        {
            calculate();
            var initialTargetFinish = currTargetFinish.contents = getTargetFinish.Invoke(outputs.forwardPass);
            drivingPaths.Add(getDrivingPaths(inputs, bwdA.contents));

            var past = irregularActuals(IrregularActualsPhase.PastActuals, diff.irregularStartEvents, diff.irregularFinishEvents);
            applyIrregularActuals(past, acts);
            calculate();
            record(dd0, dd0, SimulationEventDetail.NewIrregularActuals(past));
            var expectedRemainingLags = new Dictionary<int, int>();
            for (var r = 0; r < inputs.lags.rawArrayUnsafe.Length; r++)
            {
                if (inputs.remLags.rawArrayUnsafe[r] != inputs.lags.rawArrayUnsafe[r]) expectedRemainingLags[r] = inputs.remLags.rawArrayUnsafe[r];
            }

            var take = parameters.TreatIrregularActualsAsProgress;
            var reported = diff.activityStartedEvents.Where(e => take || !e.isIrregular).Select(e => (e.date, e.activity, isStart: true))
                .Concat(diff.activityFinishedEvents.Where(e => take || !e.isIrregular).Select(e => (e.date, e.activity, isStart: false)))
                .Where(e => exists(e.activity)).OrderBy(e => e.date).ThenBy(e => !e.isStart).ToList();
            foreach (var e in reported.Where(e => !e.isStart)) normalFinishes[e.activity] = e.date;
            var lastFinishByCalendar = new TypedIndexArray<int>(inputs.calendars.rawArrayUnsafe.Select(c => c.ToRealTimeFinish(c.ToWorkingTime(dd1))).ToArray());
            for (var a = 0; a < acts.Length; a++)
            {
                if (parameters.UseSyntheticActuals && exists(a) && acts[a].actualFinishR == int.MaxValue && !diff.post.activityExists.rawArrayUnsafe[a]) synthetic.Add(a);
                if (!running(a)) continue;
                InitializeOutOfSeqActProgress(parameters, diff, dd1, inputs, normalFinishes, stall, lastFinishByCalendar, progressInfos, dd0, a);
                if (synthetic.Contains(a)) progressInfos.Remove(a);
            }

            inputs.currentForwardPassMode = ForwardPassMode.SDA;
            calculate();
            var sdaRangeStart = events.Count;
            record(dd0, dd0, SimulationEventDetail.NewForwardPassModeChangedTo(ForwardPassMode.SDA));
            runProgress(token, reported, lastFinishByCalendar);

            inputs.currentForwardPassMode = ForwardPassMode.P6;
            calculate();
            var sdaRangeEnd = events.Count;
            record(dd1, dd1, SimulationEventDetail.NewForwardPassModeChangedTo(ForwardPassMode.P6));

            var future = irregularActuals(IrregularActualsPhase.FutureActuals, diff.remainingIrregularStartEvents, diff.remainingIrregularFinishEvents);
            applyIrregularActuals(future, acts);
            calculate();
            var grouped = events.Count;
            record(dd1, dd1, SimulationEventDetail.NewIrregularActuals(future));

            var effective = diff.durations.effectiveActRemainingDurations.rawArrayUnsafe;
            var adjustments = Enumerable.Range(0, acts.Length).Where(a => exists(a) && diff.post.activityExists.rawArrayUnsafe[a] && acts[a].actualFinishR == int.MaxValue && acts[a].rd != effective[a])
                .Select(a => new DurationAdjustment(a, acts[a].rd, effective[a])).ToArray();
            foreach (var adjustment in adjustments) acts[adjustment.activity].rd = adjustment.newRemainingDuration;
            for (var a = 0; a < acts.Length; a++)
            {
                if (diff.post.activityExists.rawArrayUnsafe[a]) inputs.activityPhysicalPercentCompletes.rawArrayUnsafe[a] = diff.post.activityPhysicalPercentComplete.rawArrayUnsafe[a];
            }
            calculate();
            var durationsAdjustmentsIndex = events.Count;
            record(dd1, dd1, SimulationEventDetail.NewDurationAdjustments(adjustments));

            var diffed = dataset.diffed.diffs.rawArrayUnsafe[diff.periodId];
            var revision = new RevisionBatch(diffed.changes,
                new RevisionSyntheticEvents(diffed.suspendResumeChanged.Where(e => exists(e.activity)).Select(SyntheticEvent.NewSuspendResumeChanged).ToArray()),
                diffed.constraintsChanged.Where(e => exists(e.activity)).Select(SyntheticEvent.NewConstraintChanged).ToArray());
            foreach (var x in revision.synthetic_events.onLoggingBack.Concat(revision.forward_synthetic_events))
            {
                applySyntheticEvent(dataset.unified.schedule, dataset.snapshots, dataset.analyzed.structures, inputs, x);
            }
            calculate();
            var revisionsIndex = events.Count;
            record(dd1, dd1, SimulationEventDetail.NewScheduleRevision(revision));
            drivingPathsSequence.Add(createDrivingPathsInterval(currDrivingPaths.contents, currDrivingPathsFirstEvtIdx.contents, events.Count - 1));

            var next = cache.createScheduleInputs(dataset, diff.post.projectId);
            forwardPass(next, outputs.buffers, outputs.forwardPass, false);
            var nextTargetFinish = getTargetFinish.Invoke(outputs.forwardPass);

            var onPre = new TypedIndexArray<int>(Enumerable.Repeat(diff.pre.projectId, events.Count).ToArray());
            return new DiffSimulation(diff, parameters, new TypedIndexArray<SimulationEvent>(events.ToArray()), new TypedIndexArray<int[]>(drivingPaths.ToArray()),
                drivingPathsSequence.ToArray(), new HotSimulation(hotStarts.ToArray(), hotFinishes.ToArray(), inputs), new[] { (revisionsIndex, revision) },
                consumption.ToArray(), outOfBand.ToArray(), switchbacks.ToArray(), earlyStarts.ToArray(), earlyFinishes.ToArray(), expectedRemainingLags, onPre, onPre,
                revisionsIndex, 0, sdaRangeStart, sdaRangeEnd, grouped, durationsAdjustmentsIndex, initialTargetFinish, currTargetFinish.contents, nextTargetFinish,
                durationsAdjustmentsIndex, grouped, 0, events.Count, initialTargetFinish, maxProjectFinish.contents);
        }

        /// <summary>Runs the data date from pre's to post's, interval by interval (see simulateDataset).</summary>
        void runProgress(CancellationToken token, List<(int date, int activity, bool isStart)> reported, TypedIndexArray<int> lastFinishByCalendar)
        {
            var (starting, finishing) = (new List<int>(), new List<int>());
            var (startingEarly, finishingEarly) = (new HashSet<(int, int)>(), new HashSet<(int, int)>());
            var (earlyActuals, outOfBandProgresses, recoveryBuffer) = (new List<EarlyActual>(), new List<OutOfBandActivityProgress>(), new List<(int, int, bool)>());
            var (consumers, consuming) = (new List<int>(), new bool[acts.Length]);
            var fwd = outputs.forwardPass;
            var next = 0;
            for (var tPrev = dd0; ;)
            {
                token.ThrowIfCancellationRequested();
                // What holds the target finish at the data date: driving activities stalled, or late
                // to start (their logic let them start before it, yet they start at its next minute).
                var held = Enumerable.Range(0, acts.Length).Where(a => isDriving(inputs, bwdA.contents, a) && (acts[a].actualStartR == int.MaxValue
                    ? fwd.actLogicalEarlyStarts.rawArrayUnsafe[a] < tPrev && fwd.actRemEarlyStarts.rawArrayUnsafe[a] <= calendarOf(a).ToRealTimeStart(calendarOf(a).ToWorkingTime(tPrev))
                    : acts[a].rd <= minRemaining(a))).ToArray();
                var t = Math.Min(dd1, (tPrev / 1440 + 1) * 1440);
                var due = next < reported.Count && reported[next].date == tPrev;
                if (next < reported.Count) t = Math.Min(t, reported[next].date);
                foreach (var a in synthetic)
                {
                    // A synthetic actual comes when the schedule has it: a start at the remaining early start, a finish once nothing remains.
                    var at = !exists(a) ? int.MaxValue : acts[a].actualStartR == int.MaxValue ? Math.Max(tPrev, fwd.actRemEarlyStarts.rawArrayUnsafe[a])
                        : running(a) && acts[a].rd == 0 ? tPrev : int.MaxValue;
                    (t, due) = (Math.Min(t, at), due || at == tPrev);
                }
                consumers.Clear();
                System.Array.Clear(consuming);
                for (var a = 0; a < acts.Length; a++)
                {
                    // Held back by logic (its remaining work starts after the data date's next
                    // working minute) under retained logic, a running activity's progress is out of sequence.
                    var cal = calendarOf(a);
                    if (!running(a) || progressInfos.ContainsKey(a) || acts[a].rd <= minRemaining(a)
                        || (!inputs.useProgressOverride && fwd.actRemEarlyStarts.rawArrayUnsafe[a] > cal.ToRealTimeStart(cal.ToWorkingTime(tPrev)))) continue;
                    consumers.Add(a);
                    consuming[a] = true;
                    t = Math.Min(t, cal.ToRealTimeFinish(cal.ToWorkingTime(tPrev) + acts[a].rd - minRemaining(a)));
                }
                if (t < tPrev || (t == tPrev && !due))
                {
                    throw new HungSimulation($"the simulation of period {diff.periodId} stands at {tPrev}");
                }

                if (t > tPrev)
                {
                    foreach (var a in consumers) acts[a].rd -= calendarOf(a).GetWorkingMinutesBetween(tPrev, t);
                    if (consumers.Count > 0) consumption.Add(new DurationConsumption(tPrev, t, consumers.ToArray()));
                    for (var a = 0; a < acts.Length; a++)
                    {
                        if (!running(a)) continue;
                        var minutes = calendarOf(a).GetWorkingMinutesBetween(tPrev, t);
                        var outOfSequence = !progressInfos.ContainsKey(a) && !consuming[a] && acts[a].rd > minRemaining(a);
                        if (minutes > 0 && (acts[a].hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) != 0)
                        {
                            // Still running into working time: its finish no longer stands on the day's last minute.
                            acts[a].hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt &= 0xdf;
                            switchbacks.Add(new StableOnFinishMinuteSwitchback(tPrev, a));
                        }
                        if (minutes == 0 || !(progressInfos.ContainsKey(a) || outOfSequence)) continue;
                        dailyTotal[a] = dailyTotal.GetValueOrDefault(a) + minutes;
                        if (outOfSequence) dailyOutOfSequence[a] = dailyOutOfSequence.GetValueOrDefault(a) + minutes;
                    }
                }
                inputs.dataDate = t;

                starting.Clear();
                finishing.Clear();
                for (; next < reported.Count && reported[next].date == t; next++)
                {
                    (reported[next].isStart ? starting : finishing).Add(reported[next].activity);
                }
                foreach (var a in synthetic)
                {
                    if (!exists(a)) continue;
                    if (acts[a].actualStartR == int.MaxValue && fwd.actRemEarlyStarts.rawArrayUnsafe[a] <= t) starting.Add(a);
                    else if (running(a) && acts[a].rd == 0) finishing.Add(a);
                }
                foreach (var a in starting) acts[a].actualStartR = t;
                foreach (var a in finishing)
                {
                    ref var act = ref acts[a];
                    if (act.actualStartR == int.MaxValue) act.actualStartR = t;
                    (act.actualFinishR, act.rd) = (t, 0);
                    act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt &= 0xdf;
                    dailyTotal.Remove(a);
                    progressInfos.Remove(a);
                }

                var (targetFinishBefore, eventsBefore, outOfBandBefore) = (currTargetFinish.contents, events.Count, outOfBand.Count);
                processIntervalFinish(parameters, diff, events, dd1, inputs, outputs.buffers, fwd, normalFinishes, stall, lastFinishByCalendar, progressInfos, dailyTotal, dailyOutOfSequence,
                    getTargetFinish, starting, finishing, startingEarly, finishingEarly, earlyActuals, outOfBandProgresses, outOfBand, drivingPaths, drivingPathsSequence, recoveryBuffer,
                    bwdA, bwdB, maxProjectFinish, currTargetFinish, currDrivingPaths, currDrivingPathsFirstEvtIdx, t, t % 1440 == 0 || t == dd1);
                foreach (var a in starting.Where(synthetic.Contains)) progressInfos.Remove(a);
                var flag = (int a) => synthetic.Contains(a) ? t | int.MinValue : t;
                foreach (var a in starting) (startingEarly.Any(e => e.Item1 == a) ? earlyStarts : hotStarts).Add(new ActualChange(flag(a), a));
                foreach (var a in finishing) (finishingEarly.Any(e => e.Item1 == a) ? earlyFinishes : hotFinishes).Add(new ActualChange(flag(a), a));

                if (starting.Count == 0 && finishing.Count == 0 && outOfBand.Count == outOfBandBefore) calculate();
                if (events.Count == eventsBefore)
                {
                    currTargetFinish.contents = targetFinishBefore;
                    record(tPrev, t, SimulationEventDetail.NewEngineEvent(held), optional: true);
                }
                if (t == dd1) return;
                tPrev = t;
            }
        }
    }
}
