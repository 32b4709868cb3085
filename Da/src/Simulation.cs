/*
 * Replays a simulation onto a schedule's inputs at one point in its timeline, and turns its
 * driving-path sequence into intervals bounded by instants. postprocessPathsSequence walks the
 * sequence once and emits each interval only when the next one fixes where it ends.
 * playBackSimulation mutates the inputs in a fixed order: the data date and forward-pass mode,
 * then remaining durations, then actual dates, revisions and percent completes. Revisions go
 * through applySyntheticEvent to the constraint or suspend/resume handlers. Several steps share
 * bit 32 of each activity's flag byte: they set it only for a warranted finish and clear it on
 * switchbacks and actual finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Drarotro;
using Drarotro.Scheduling;
using static Drarotro.Scheduling.Calendars;
using UtilFs.Collections;

namespace Da
{
    public static partial class Simulation
    {
        /// <summary>
        /// Requires a non-empty sequence, because the last element is read after the loop. Each
        /// interval is emitted one iteration late: its end instant is the current interval's
        /// iEvEnd, so the result has one entry per input interval, in the same order.
        /// </summary>
        public static Simulation.PostprocessedDrivingPathsInterval[] postprocessPathsSequence(
            TypedIndexArray<Simulation.SimulationEvent> events,
            TypedIndexArray<int[]> paths,
            Simulation.DrivingPathsInterval[] sequence)
        {
            // An interval counts as a ticker when any event it covers is a constraint change, a
            // suspend/resume change, irregular actuals or duration adjustments.
            static bool isTickerEvent(Simulation.SimulationEventDetail detail) =>
                detail.IsConstraintChanged
                || detail.IsSuspendResumeChanged
                || detail.IsIrregularActuals
                || detail.IsDurationAdjustments;

            var postprocessed = new List<Simulation.PostprocessedDrivingPathsInterval>();

            // Reused for every interval and cleared before use, so one set serves the
            // set-difference test of all iterations.
            var hashSet = new HashSet<int>();
            // Holds the previous interval's iEvEnd, which becomes the start instant of the
            // interval emitted next. The -1 is never emitted, because the first emission happens
            // only after one iteration has overwritten it.
            int iCumulative = -1;
            // Holds the previous interval's ticker flag, so it is emitted with the interval it was
            // computed for.
            var justToldTicker = false;

            for (int iSeq = 0; iSeq < sequence.Length; ++iSeq)
            {
                var dpi = sequence[iSeq];
                int iPath = dpi.driving_path_index;
                var path = paths.rawArrayUnsafe[iPath];

                var startEvent = dpi.driving_path_start_event_inclusive;
                var endEvent = dpi.driving_path_end_event_inclusive;

                int iEvStart;
                int iEvEnd;
                bool isTicker;

                // No start event means the interval begins before any event, so both instants
                // collapse to the first event's go_instant.
                if (startEvent.IsNone)
                {
                    // With a known end, only events 0 through that end are checked for tickers.
                    // Without any end, the interval is treated as a ticker outright.
                    if (endEvent.IsSome)
                    {
                        var iEnd = endEvent.Item;
                        isTicker = false;
                        for (var iEv = 0; iEv <= iEnd; iEv++)
                        {
                            isTicker = isTicker || isTickerEvent(events.rawArrayUnsafe[iEv].detail);
                        }
                        iEvStart = events.rawArrayUnsafe[0].go_instant;
                        iEvEnd = events.rawArrayUnsafe[0].go_instant;
                    }
                    else
                    {
                        iEvStart = events.rawArrayUnsafe[0].go_instant;
                        iEvEnd = events.rawArrayUnsafe[0].go_instant;
                        isTicker = true;
                    }
                }
                else if (endEvent.IsNone)
                {
                    // A start event with no end event is rejected as impossible for the caller's
                    // data.
                    throw new Exception("impossible");
                }
                else
                {
                    var iStart = startEvent.Item;
                    var iEnd = endEvent.Item;
                    var startingEvent = events.rawArrayUnsafe[iStart];

                    // A schedule-revision start stretches the end to the event's end_instant only
                    // when the path gained members, so a revision that just drops members still
                    // ends at go_instant.
                    if (startingEvent.detail.IsScheduleRevision)
                    {
                        bool hasNewPathMembers;
                        if (iSeq == 0)
                        {
                            hasNewPathMembers = false;
                        }
                        else
                        {
                            // Computes this path minus the previous path. For example, previous
                            // [1,2] and current [2,3] leave {3}, so the path has new members.
                            // Identical paths or a pure subset leave an empty set.
                            hashSet.Clear();
                            var previousPath = paths.rawArrayUnsafe[sequence[iSeq - 1].driving_path_index];
                            hashSet.UnionWith(path);
                            foreach (var member in previousPath)
                            {
                                hashSet.Remove(member);
                            }
                            hasNewPathMembers = hashSet.Count > 0;
                        }
                        // When the end equals the start's go_instant (iEvStart), the emitted
                        // previous interval keeps its own end event. Otherwise it takes this
                        // interval's start event.
                        iEvEnd = hasNewPathMembers ? startingEvent.end_instant : startingEvent.go_instant;
                    }
                    else
                    {
                        iEvEnd = startingEvent.go_instant;
                    }

                    isTicker = false;
                    // Ticker detection spans every event from start to end inclusive, not just the
                    // starting event.
                    for (var iEv = iStart; iEv <= iEnd; iEv++)
                    {
                        isTicker = isTicker || isTickerEvent(events.rawArrayUnsafe[iEv].detail);
                    }
                    iEvStart = events.rawArrayUnsafe[iStart].go_instant;
                }

                // The previous interval runs from the prior iEvEnd to this iEvEnd. If this
                // interval is zero-length (iEvStart == iEvEnd), the previous one keeps its own end
                // event. Otherwise its end event becomes this interval's start event.
                if (iSeq > 0)
                {
                    var dpi_ = sequence[iSeq - 1];
                    var driving_path_index = dpi_.driving_path_index;
                    var driving_path_start_event_inclusive = dpi_.driving_path_start_event_inclusive;
                    postprocessed.Add(new Simulation.PostprocessedDrivingPathsInterval(
                        driving_path_index,
                        driving_path_start_event_inclusive,
                        iEvStart == iEvEnd
                        ? dpi_.driving_path_end_event_inclusive
                        : dpi.driving_path_start_event_inclusive,
                        iCumulative,
                        iEvEnd,
                        justToldTicker,
                        false));
                }

                // Carried forward as the start instant of the next emitted interval.
                iCumulative = iEvEnd;

                // Saved here so the flag travels with this interval when it is emitted on the next
                // iteration or after the loop.
                justToldTicker = isTicker;
            }

            // The last interval has no successor, so it is closed here with the end_instant of the
            // very last event.
            var dpi2 = sequence[sequence.Length-1-0];
            var dpi3 = new Simulation.PostprocessedDrivingPathsInterval(
                dpi2.driving_path_index,
                dpi2.driving_path_start_event_inclusive,
                dpi2.driving_path_end_event_inclusive,
                iCumulative,
                events.rawArrayUnsafe[events.rawArrayUnsafe.Length-1].end_instant,
                justToldTicker,
                false);
            postprocessed.Add(dpi3);

            return postprocessed.ToArray();
        }

        /// <summary>
        /// Mutates scheduleInputs in place to reflect the simulation at ptr. Durations, actual
        /// dates, revision effects and percent completes are applied in a fixed order, and the
        /// later steps overwrite fields set by earlier ones.
        /// </summary>
        public static void playBackSimulation(
            Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule,
            TypedIndexArray<Types.ScheduleSnapshot> snapshots,
            TypedIndexArray<ScheduleStructure.Structure> structures,
            Simulation.SimulationPtr ptr,
            ScheduleInputs<Types.UnifiedCalendarVersion> scheduleInputs)
        {
            var simulation = ptr.currentSimulation;

            // This value serves both as the data date and as the cut-off instant that every
            // consumption and change list below is compared with.
            var iEv = ptr.currentEventIndexOrHotIndexOtherwise;
            scheduleInputs.dataDate = iEv;

            ForwardPassMode forwardPassMode;
            var atIndex = ptr.atIndexOrDefault;
            // P6 is the default. SDA is chosen only when atIndex lies in the half-open range from
            // sdaRangeStartInclusive to sdaRangeEndExclusive.
            if (atIndex.IsNone)
            {
                forwardPassMode = ForwardPassMode.P6;
            }
            else
            {
                var iAtIndex = atIndex.Item;
                if (iAtIndex >= simulation.sdaRangeStartInclusive && iAtIndex < simulation.sdaRangeEndExclusive)
                {
                    // rem lags for tasks that started but haven't finished since
                    var remLags = scheduleInputs.remLags;
                    // Each listed activity's entry in remLags is overwritten, and the others are
                    // left as they were.
                    foreach (var (iAct, newRemLag) in simulation.expectedRemainingLagMinutesByActivityIndex)
                    {
                        remLags.rawArrayUnsafe[iAct] = newRemLag;
                    }

                    forwardPassMode = ForwardPassMode.SDA;
                }
                else
                {
                    forwardPassMode = ForwardPassMode.P6;
                }
            }
            scheduleInputs.currentForwardPassMode = forwardPassMode;

            // Expects the schedule sorted by fromInstantInclusive, because the loop stops at the
            // first entry that does not begin strictly before iEv.
            foreach (var by in simulation.durationConsumptionSchedule)
            {
                if (by.fromInstantInclusive < iEv)
                {
                    foreach (var iAct in by.actIds)
                    {
                        ref var ai = ref scheduleInputs.activities.rawArrayUnsafe[iAct];
                        var cal = scheduleInputs.calendars.rawArrayUnsafe[ai.calendarId];
                        // Only the part before iEv is consumed, counted in the activity's own
                        // calendar. For example, an entry from 100 to 500 with iEv at 300
                        // subtracts the working minutes between 100 and 300.
                        var minutes =
                            cal.GetWorkingMinutesBetween(
                                by.fromInstantInclusive,
                                Math.Min(by.toInstantExclusive,
                                iEv));
                        ai.rd = ai.rd - minutes;
                    }
                }
                else
                {
                    break;
                }
            }

            // Uses <= where the duration schedule uses <, so a consumption logged exactly at iEv
            // is applied. It too expects ascending order and stops at the first later entry.
            foreach (var b in simulation.outOfBandDurationConsumptions)
            {
                if (b.iEv <= iEv)
                {
                    ref var ai = ref scheduleInputs.activities.rawArrayUnsafe[b.toAct];
                    var a = ai.rd - b.minutes;
                    ai.rd = a;
                    // Bit 32 is set only when this subtraction leaves exactly zero and the
                    // consumption is marked as a warranted finish. In every other case the bit is
                    // cleared.
                    var warrantedFinish = a == 0 && b.becauseWarrantedFinishDate;
                    ai.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt = warrantedFinish
                        ? (byte)(ai.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt | 32)
                        : (byte)(ai.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 223);
                }
                else
                {
                    break;
                }
            }

            // Runs after the out-of-band consumptions, so a switchback strictly before iEv clears
            // bit 32 even if a consumption above had just set it.
            foreach (var sb in simulation.stableOnFinishMinuteSwitchbacks)
            {
                if (sb.instant < iEv)
                {
                    ref var ai = ref scheduleInputs.activities.rawArrayUnsafe[sb.activity];
                    ai.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt = (byte)(ai.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 223U);
                }
                else
                {
                    break;
                }
            }

            var matchValue6 = ptr.atIndexOrDefault;
            // Everything below, including actual dates, revisions and percent completes, is
            // applied only when the pointer carries an index.
            if (matchValue6.IsSome)
            {
                var iAt = matchValue6.Item;
                var activities = scheduleInputs.activities;

                // The event at irregular_actuals_index must hold irregular actuals, otherwise
                // playback throws.
                var ir = simulation.streamedIrregularActuals.rawArrayUnsafe[simulation.irregular_actuals_index];
                var irregularActuals = ir.detail is Simulation.SimulationEventDetail.IrregularActuals irregular ? irregular.Item : throw new Exception("impossible");
                var ias = irregularActuals.irregularActualStarts;
                var iaf = irregularActuals.irregularActualFinishes;

                // Starts are written before finishes, so a finish in the same batch sees a start
                // already set and keeps it.
                foreach (var ias_ in ias)
                {
                    activities.rawArrayUnsafe[ias_.actual.activity]
                        .actualStartR
                        = ias_.actual.instant;
                }

                foreach (var iaf_ in iaf)
                {
                    ref var act = ref activities.rawArrayUnsafe[iaf_.actual.activity];
                    // Int32.MaxValue in actualStartR means no actual start. A finish on such an
                    // activity also gets its start set to the finish instant.
                    if (act.actualStartR == Int32.MaxValue)
                    {
                        // there was an instantaneous switchback period
                        act.actualStartR = iaf_.actual.instant;
                    }
                    act.actualFinishR = iaf_.actual.instant;
                    act.rd = 0;
                    act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt = (byte)(act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 0xdfU);
                }

                // Strictly greater: at an index equal to sdaRangeStartInclusive, none of the
                // change lists, grouped actuals, adjustments, revisions or percent-complete
                // updates below are applied.
                if (iAt > simulation.sdaRangeStartInclusive)
                {
                    foreach (var asc in simulation.hotSimulation.actualStartChanges)
                    {
                        // The top bit of instant is masked off before comparing, so only the low
                        // 31 bits count as the instant. For example, 0x80000064 compares as 100.
                        var iAvailableAfter = asc.instant & 0x7fffffff;
                        // Each list must be in ascending order of masked instant, because the loop
                        // stops at the first change that is still in the future.
                        if (iAvailableAfter <= iEv)
                        {
                            var iAct = asc.activity;
                            activities.rawArrayUnsafe[iAct].actualStartR = iAvailableAfter;
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Applied after the hot list, so an early change for the same activity
                    // overwrites its start.
                    foreach (var asc in simulation.earlyActualStartChanges)
                    {
                        var iAvailableAfter = asc.instant & 0x7fffffff;
                        if (iAvailableAfter <= iEv)
                        {
                            var iAct = asc.activity;
                            activities.rawArrayUnsafe[iAct].actualStartR = iAvailableAfter;
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Handled the same way as the irregular finishes above: the start is filled if
                    // missing, the finish is set, rd becomes 0 and bit 32 is cleared.
                    foreach (var afc in simulation.hotSimulation.actualFinishChanges)
                    {
                        var iAvailableAfter = afc.instant & 0x7fffffff;
                        if (iAvailableAfter <= iEv)
                        {
                            var iAct = afc.activity;
                            ref var act = ref activities.rawArrayUnsafe[iAct];
                            if (act.actualStartR == Int32.MaxValue)
                            {
                                // there was an instantaneous switchback period
                                act.actualStartR = iAvailableAfter;
                            }
                            act.actualFinishR = iAvailableAfter;
                            act.rd = 0;
                            act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt = (byte)(act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 0xdfU);
                        }
                        else
                        {
                            break;
                        }
                    }

                    foreach (var afc in simulation.earlyActualFinishChanges)
                    {
                        var iAvailableAfter = afc.instant & 0x7fffffff;
                        if (iAvailableAfter <= iEv)
                        {
                            var iAct = afc.activity;
                            ref var act = ref activities.rawArrayUnsafe[iAct];
                            if (act.actualStartR == Int32.MaxValue)
                            {
                                // there was an instantaneous switchback period
                                act.actualStartR = iAvailableAfter;
                            }
                            act.actualFinishR = iAvailableAfter;
                            act.rd = 0;
                            act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt = (byte)(act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 0xdfU);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Grouped actuals are applied once atIndex reaches the bound, and they
                    // override any dates the change lists wrote for the same activities.
                    if (iAt >= simulation.groupedActualsHereInclusiveLowerBound)
                    {
                        applyGroupedActuals(simulation, activities, null);
                    }

                    // Adjustments come after the finishes, so their remaining durations replace
                    // whatever rd was left, including the 0 written for finished activities.
                    if (iAt >= simulation.durations_adjustments_index)
                    {
                        var adjustmentsEvent = simulation.streamedIrregularActuals.rawArrayUnsafe[simulation.durations_adjustments_index];
                        var durationAdjustments = adjustmentsEvent.detail is Simulation.SimulationEventDetail.DurationAdjustments adjustments ? adjustments.Item : throw new Exception("impossible");

                        foreach (var adjustment in durationAdjustments)
                        {
                            var na = adjustment.newRemainingDuration; var iAct = adjustment.activity;
                            activities.rawArrayUnsafe[iAct].rd = na;
                        }
                    }

                    // Revisions are expected in ascending order of index. Every revision at or
                    // before atIndex is replayed, and the loop stops at the first later one.
                    foreach (var (iRev, revbatch) in simulation.scheduleRevisions)
                    {
                        if (iRev <= iAt)
                        {
                            // Within a revision, the events from onLoggingBack are applied before
                            // forward_synthetic_events, so a later event for the same activity
                            // wins.
                            foreach (var x in revbatch.synthetic_events.onLoggingBack)
                            {
                                applySyntheticEvent(
                                    unifiedSchedule, snapshots, structures, scheduleInputs, x);
                            }

                            foreach (var x in revbatch.forward_synthetic_events)
                            {
                                applySyntheticEvent(
                                    unifiedSchedule, snapshots, structures, scheduleInputs, x);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Three tiers by atIndex: copy the hottest state whole, interpolate and then
                    // fix the grouped actuals, or interpolate only.
                    if (iAt >= simulation.activityPhysicalPercentCompletesHereInclusiveLowerBound)
                    {
                        var src = simulation.hotSimulation.hottestState.activityPhysicalPercentCompletes.rawArrayUnsafe;
                        var dst = scheduleInputs.activityPhysicalPercentCompletes.rawArrayUnsafe;
                        var buf = scheduleInputs.activityPhysicalPercentCompletes;
                        // Copies as many elements as the destination holds, so the hottest state's
                        // array must be at least that long.
                        System.Array.Copy(src, dst, buf.rawArrayUnsafe.Length);
                    }
                    else if (iAt >= simulation.activityPhysicalPercentCompletesHereInclusiveGrouped)
                    {
                        calculatePhysicalPercentCompletes(
                            scheduleInputs, simulation, activities, null);
                    }
                    else
                    {
                        calculatePhysicalPercentCompletes_ancient(
                            scheduleInputs, simulation, activities, null);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the slice of streamed events that the timeline covers, clipped to the array, and
        /// bundles it with the simulation's path and change data.
        /// </summary>
        public static Simulation.CachedGo getCachedGo(Simulation.DiffSimulation simulation)
        {
            var a = simulation.streamedIrregularActuals.rawArrayUnsafe;
            var a1 = simulation.eventTimelineStartIndexInclusive;
            var a2 = simulation.eventTimelineStartIndexInclusive+simulation.eventTimelineLength-1;
            var l = a.Length;
            // Clips the requested inclusive range to the array. For example, with 10 events, start
            // 8 and length 5, the end 12 becomes 9, so a[8] and a[9] are copied.
            var start = a1 >= 0 ? a1 : 0;
            var lastInclusiveIndex = a2 < 0+l ? a2 : 0+l-1;
            var lenNeeded_inclusive = lastInclusiveIndex - start + 1;
            // A range that lies wholly outside the array yields an empty copy instead of a
            // negative length.
            var lenNeeded = lenNeeded_inclusive < 0 ? 0 : lenNeeded_inclusive;
            var b = new SimulationEvent[lenNeeded];
            for (var i = 0; i <= (lenNeeded-1); i++)
            {
                b[i] = a[start+i];
            }

            // The unclipped timeline start is stored, so a negative start is not adjusted to the 0
            // actually used for the copy.
            return new Simulation.CachedGo(
                b,
                simulation.eventTimelineStartIndexInclusive,
                simulation.drivingPaths,
                simulation.drivingPathsSequence,
                simulation.snapshotIndexByEvent,
                simulation.calendarVersionByEvent,
                simulation.durationConsumptionSchedule,
                simulation.outOfBandDurationConsumptions,
                simulation.stableOnFinishMinuteSwitchbacks,
                simulation.earlyActualStartChanges,
                simulation.earlyActualFinishChanges);
        }

        /// <summary>
        /// Applies a constraint change to one activity: it rewrites the activity's constraint word
        /// and flags, stores the new constraint, and keeps the topologically sorted ALAP list in
        /// step.
        /// </summary>
        internal static void applyConstraintChanged(
            TypedIndexArray<ScheduleStructure.Structure> structures,
            ScheduleInputs<Types.UnifiedCalendarVersion> schedule,
            SyntheticEvent @event,
            Unit unitVar)
        {
            var constraintChanged = ((SyntheticEvent.ConstraintChanged)@event).Item;
            var iAct = constraintChanged.activity;
            var newConstraint = constraintChanged.newActivityConstraint;
            var latestConstraintDate_mustCalcPhysPcOnFin = constraintChanged.latestConstraintDate_mustCalcPhysPcOnFin;

            ref var ai = ref schedule.activities.rawArrayUnsafe[iAct];

            // A value of 5 in the low three bits of the old word marks the activity as previously
            // ALAP. This is read before the word is overwritten.
            var prevConstraint = (ai.exists_activityConstraint & 7) == 5;
            var currentConstraint_isAlap = newConstraint.Equals(ActivityConstraint.AsLateAsPossible);
            // The sign bit of the constraint word survives the rewrite. Every other bit comes from
            // the event's value.
            var hasConstraint_pruneDate_isDownTh = (ai.exists_activityConstraint & int.MinValue) != 0;
            var hasDurationLatency = (ai.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 8) != 0;
            var hasStarted = (ai.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 16) != 0;
            ai.exists_activityConstraint = (hasConstraint_pruneDate_isDownTh ? int.MinValue : 0) | latestConstraintDate_mustCalcPhysPcOnFin;
            // Combines every existing bit of the flag byte, and bits 8 and 16 stay as they were.
            var flags = (byte)(ai.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt | (hasDurationLatency ? 8 : 0) | (hasStarted ? 16 : 0));
            // Bit 4 is set exactly when the new value has any of its low three bits set, and
            // cleared otherwise.
            ai.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt = (latestConstraintDate_mustCalcPhysPcOnFin & 7) > 0
                ? (byte)(flags | 4)
                : (byte)(flags & 251);
            schedule.activityConstraints.rawArrayUnsafe[iAct] = newConstraint;

            // Only a transition into or out of ALAP touches the list. A change between two
            // non-ALAP constraints, or from ALAP to ALAP, leaves it alone.
            if (prevConstraint && !currentConstraint_isAlap)
            {
                schedule.topoSortedAlapActivityIds.Remove(iAct);
            }
            else if (!prevConstraint && currentConstraint_isAlap)
            {
                // A newly ALAP activity goes just before the first listed activity of its chain.
                // For example, with list [4,9] where 9 shares the chain, it is inserted at
                // position 1. With no chain member listed, it is appended.
                var chainIdByActivityId = structures.rawArrayUnsafe[schedule.structure].chainIdByActivityId;
                var iChainMember = chainIdByActivityId.rawArrayUnsafe[iAct];
                var idx = schedule.topoSortedAlapActivityIds.FindIndex(o => chainIdByActivityId.rawArrayUnsafe[o] == iChainMember);
                if (idx == -1)
                {
                    schedule.topoSortedAlapActivityIds.Add(iAct);
                }
                else
                {
                    schedule.topoSortedAlapActivityIds.Insert(idx, iAct);
                }
            }
        }

        /// <summary>
        /// Keeps the suspend/resume map and bit 1 of the flag byte in agreement: an entry exists
        /// exactly when bit 1 is set by this method.
        /// </summary>
        internal static void applySuspendResumeChanged(
            ScheduleInputs<Types.UnifiedCalendarVersion> schedule,
            SyntheticEvent @event,
            Unit unitVar)
        {
            var suspendResumeChanged = ((SyntheticEvent.SuspendResumeChanged)@event).Item;
            var iAct = suspendResumeChanged.activity;
            var newSuspendDate = suspendResumeChanged.newSuspendDate;
            var newResumeDate = suspendResumeChanged.newResumeDate;

            // When both dates are absent the entry is removed and bit 1 cleared, whereas one
            // absent date is stored as Int32.MinValue.
            if (newSuspendDate.IsNone && newResumeDate.IsNone)
            {
                schedule.activitySuspendResumeDates.Remove(iAct);
                ref var ai = ref schedule.activities.rawArrayUnsafe[iAct];
                ai.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt = (byte)(ai.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 254u);
            }
            else
            {
                schedule.activitySuspendResumeDates[iAct] = (
                    newSuspendDate.IsNone ? Int32.MinValue : newSuspendDate.Item,
                    newResumeDate.IsNone ? Int32.MinValue : newResumeDate.Item
                );
                ref var ai = ref schedule.activities.rawArrayUnsafe[iAct];
                ai.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt = (byte)(ai.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt | 1u);
            }
        }

        /// <summary>Replays a revision onto the inputs: a constraint change or new suspend and resume dates.</summary>
        internal static void applySyntheticEvent(
            Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule,
            TypedIndexArray<Types.ScheduleSnapshot> snapshots,
            TypedIndexArray<ScheduleStructure.Structure> structures,
            ScheduleInputs<Types.UnifiedCalendarVersion> scheduleInputs,
            SyntheticEvent @event)
        {
            // Any tag other than ConstraintChanged is sent to the suspend/resume handler, whose
            // cast throws if the event is of some other kind.
            if (@event.Tag == SyntheticEvent.Tags.ConstraintChanged)
            {
                applyConstraintChanged(structures, scheduleInputs, @event, null);
            }
            else
            {
                applySuspendResumeChanged(scheduleInputs, @event, null);
            }
        }

        /// <summary>
        /// Sets the actual dates of irregular actuals as the playback sets those before the
        /// period: a start; a finish with no remaining duration, which also starts an activity
        /// that has no start.
        /// </summary>
        internal static void applyIrregularActuals(Simulation.IrregularActuals actuals, ActivityInputs[] activities)
        {
            // Starts are written first, so a finish in the same batch keeps that start instead of
            // using its own instant.
            foreach (var start in actuals.irregularActualStarts)
            {
                activities[start.actual.activity].actualStartR = start.actual.instant;
            }
            foreach (var finish in actuals.irregularActualFinishes)
            {
                ref var act = ref activities[finish.actual.activity];
                if (act.actualStartR == Int32.MaxValue)
                {
                    act.actualStartR = finish.actual.instant;
                }
                act.actualFinishR = finish.actual.instant;
                act.rd = 0;
                // Clears bit 32, as the playback does for every finish.
                act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt &= 0xdf;
            }
        }

        /// <summary>The irregular actuals that lie after the period, set as a group at its end.</summary>
        internal static void applyGroupedActuals(Simulation.DiffSimulation simulation, TypedIndexArray<ActivityInputs> activities, Unit unitVar)
        {
            // The event at groupedActualsHereInclusiveLowerBound must be irregular actuals. Any
            // other kind throws.
            var grouped = simulation.streamedIrregularActuals.rawArrayUnsafe[simulation.groupedActualsHereInclusiveLowerBound].detail;
            applyIrregularActuals(grouped is Simulation.SimulationEventDetail.IrregularActuals g ? g.Item : throw new Exception("impossible"), activities.rawArrayUnsafe);
        }

        /// <summary>
        /// The physical percent complete of each existing activity while the period runs: the
        /// period start's, moved toward the next update's as far as the activity's remaining
        /// duration has moved toward the next update's (all the way once it finished).
        /// </summary>
        internal static void calculatePhysicalPercentCompletes_ancient(
            ScheduleInputs<Types.UnifiedCalendarVersion> scheduleInputs, Simulation.DiffSimulation simulation, TypedIndexArray<ActivityInputs> activities, Unit unitVar)
        {
            var (pre, post) = (simulation.diff.pre, simulation.diff.post);
            var pcs = scheduleInputs.activityPhysicalPercentCompletes.rawArrayUnsafe;
            var effective = simulation.diff.durations.effectiveActRemainingDurations.rawArrayUnsafe;
            for (var a = 0; a < pcs.Length; a++)
            {
                var act = activities.rawArrayUnsafe[a];
                // Activities with a clear sign bit in their constraint word, or missing from the
                // next update, keep their current percent complete.
                if ((act.exists_activityConstraint & int.MinValue) == 0 || !post.activityExists.rawArrayUnsafe[a])
                {
                    continue;
                }
                var rdBefore = pre.activityRemainingDuration.rawArrayUnsafe[a];
                // For example, a remaining duration of 100 before, an effective remaining duration
                // of 20 and a current rd of 60 give 40/80 = 0.5. A finished activity counts as 1,
                // and equal before and effective values count as 0 to avoid dividing by zero.
                var moved = act.actualFinishR < int.MaxValue ? 1.0
                    : rdBefore == effective[a] ? 0.0 : Math.Clamp((double)(rdBefore - act.rd) / (rdBefore - effective[a]), 0.0, 1.0);
                var pcBefore = pre.activityPhysicalPercentComplete.rawArrayUnsafe[a];
                // Interpolates linearly. With 0.5 moved, 10 before and 50 after, the result is 30.
                pcs[a] = pcBefore + moved * (post.activityPhysicalPercentComplete.rawArrayUnsafe[a] - pcBefore);
            }
        }

        /// <summary>As calculatePhysicalPercentCompletes_ancient, with the next update's for the activities of the grouped actuals.</summary>
        internal static void calculatePhysicalPercentCompletes(
            ScheduleInputs<Types.UnifiedCalendarVersion> scheduleInputs, Simulation.DiffSimulation simulation, TypedIndexArray<ActivityInputs> activities, Unit unitVar)
        {
            // Interpolates first, then overwrites the grouped activities. This order makes the
            // next update's value win for them.
            calculatePhysicalPercentCompletes_ancient(scheduleInputs, simulation, activities, unitVar);
            var grouped = ((Simulation.SimulationEventDetail.IrregularActuals)simulation.streamedIrregularActuals.rawArrayUnsafe[simulation.groupedActualsHereInclusiveLowerBound].detail).Item;
            var postPcs = simulation.diff.post.activityPhysicalPercentComplete.rawArrayUnsafe;
            // An activity that appears among both the starts and the finishes is written twice
            // with the same value, so the duplicate has no effect.
            foreach (var a in grouped.irregularActualStarts.Select(s => s.actual.activity).Concat(grouped.irregularActualFinishes.Select(f => f.actual.activity)))
            {
                scheduleInputs.activityPhysicalPercentCompletes.rawArrayUnsafe[a] = postPcs[a];
            }
        }
    }
}
