/*
 * At the end of each simulation interval, applies the day's accumulated working minutes as
 * out-of-band progress to activity remaining durations. When any activity starts or finishes, or
 * any duration changed, it reruns the forward and backward passes and records a Recovery event
 * listing the early actuals and the progress. Early transitions are collected against the forward
 * pass output from before the rerun. The new backward pass goes into B and is compared with A, the
 * previous one, to detect a change of driving paths, and then the two are swapped. Distinct
 * driving-path arrays are kept once in drivingPaths, and drivingPathsSequence records the event
 * ranges over which each applied. Starting activities then get their stall floor and progress
 * rate, and finishing activities drop their stall entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using UtilG = UtilFs.General;
using UtilC = UtilFs.Collections;
using PriScheduling = Drarotro.Scheduling;
using PriSchedulingEngine = Drarotro.Scheduling.Engine;
using static Da.Types;

namespace Da
{
	public static partial class Simulation
	{
		/// <summary>
		/// The order of steps matters: early activities must be collected before forwardPass
		/// refills forwardPassOutput, and affectsTasks must be computed before currTargetFinish and
		/// the A/B backward outputs are updated at the end.
		/// </summary>
		internal static void processIntervalFinish(
		SimulationParameters parameters, Customization.CustomizedDiff diff, List<SimulationEvent> events, int periodFinish, PriScheduling.ScheduleInputs<UnifiedCalendarVersion> scheduleInputs, PriScheduling.ScheduleCalculationBuffers engineBuffers,
		PriScheduling.ForwardPassOutput forwardPassOutput, Dictionary<int, int> normalFinishesByAct, Dictionary<int, int> actMinRemainingBeforeStall, UtilC.TypedIndexArray<int> lastFinishMinInPeriodByCalId, Dictionary<int, ActProgressInfo> actProgressInfos, Dictionary<int, int> actDailyTotalWorkingMin, Dictionary<int, int> actDailyOutOfSequenceProgress,
		FSharpFunc<PriScheduling.ForwardPassOutput, int> getTargetFinish, List<int> startingActivities, List<int> finishingActivities, HashSet<(int, int)> startingEarlyActivities, HashSet<(int, int)> finishingEarlyActivities, List<EarlyActual> earlyActuals, List<OutOfBandActivityProgress> outOfBandProgresses, List<OutOfBandDurationConsumptionInstant> outOfBandProgressInstants,
		List<int[]> drivingPaths, List<DrivingPathsInterval> drivingPathsSequence, List<(int, int, bool)> actOutOfBandProgressRecoveryBuffer,
		FSharpRef<PriScheduling.BackwardPassOutput> backwardPassOutputA, FSharpRef<PriScheduling.BackwardPassOutput> backwardPassOutputB, FSharpRef<int> maxProjectFinish, FSharpRef<int> currTargetFinish, FSharpRef<int> currDrivingPaths, FSharpRef<int> currDrivingPathsFirstEvtIdx, int intervalFinish,
		bool isOutOfBandProgressTime)
		{
			// These sets are reused across calls and only describe this interval's transitions.
			startingEarlyActivities.Clear();
			finishingEarlyActivities.Clear();

			var anyActivityTransitions = startingActivities.Count > 0 || finishingActivities.Count > 0;
			// Runs while forwardPassOutput still holds the previous calculation, so the dates it
			// compares against are the ones the schedule had before this interval's changes.
			if (anyActivityTransitions) collectEarlyActivities(scheduleInputs, forwardPassOutput, actDailyOutOfSequenceProgress, startingActivities, finishingActivities, startingEarlyActivities, finishingEarlyActivities, intervalFinish, null);

			actOutOfBandProgressRecoveryBuffer.Clear();
			var anyOutOfBandProgressApplied = false;
			// The daily accumulators are consumed, and cleared, only at out-of-band progress time;
			// otherwise they keep adding up.
			if (isOutOfBandProgressTime && actDailyTotalWorkingMin.Count > 0)
			{
				foreach (var (actId, totalWorkingMin) in actDailyTotalWorkingMin)
				{
					if (totalWorkingMin <= 0) continue;
					ref var act = ref scheduleInputs.activities.rawArrayUnsafe[actId];
					var maybeOosProgress = UtilG.tryGetValueV(actDailyOutOfSequenceProgress, actId);
					var oosProgress = maybeOosProgress.IsSome ? maybeOosProgress.Value : 0;
					// The day's progress counts as the last one when all of its working minutes
					// were out-of-sequence progress, e.g. totalWorkingMin 120 and oosProgress 120.
					var isLastProgressInDay = oosProgress == totalWorkingMin;

					ref var progInfo = ref CollectionsMarshal.GetValueRefOrNullRef(actProgressInfos, actId);
					int newRemainingDuration;
					if (Unsafe.IsNullRef(ref progInfo))
					{
						// Without a spread rate, the out-of-sequence minutes are taken directly
						// but never below the diff's effective remaining duration, e.g. remaining
						// 300, oos 120, floor 200 gives max(180, 200) = 200.
						newRemainingDuration = oosProgress > 0 ? Math.Max(act.remainingDuration - oosProgress, diff.durations.effectiveActRemainingDurations.rawArrayUnsafe[actId]) : act.remainingDuration;
					}
					else
					{
						// Working minutes accumulate across days, so consumption is recomputed
						// from the total rather than added per day, e.g. rate 0.5, cumulative 100
						// + 60 = 160 gives 80 consumed.
						var newCumulativeWorkingMin = progInfo.cumulativeWorkingMin + totalWorkingMin;
						var consumedDuration = progInfo.durationRate * newCumulativeWorkingMin;
						progInfo.cumulativeWorkingMin = newCumulativeWorkingMin;

						var minRemainingDuration = diff.durations.effectiveActRemainingDurations.rawArrayUnsafe[actId];
						// Once the interval reaches the progress end, the duration snaps to the
						// floor and rounding drift is discarded.
						if (intervalFinish >= progInfo.endMin)
						{
							newRemainingDuration = minRemainingDuration;
						}
						else
						{
							// With initialDuration 480 and consumed 80, the duration is 400, then
							// it is raised to the floor if below it; Math.Round uses
							// round-half-to-even by default.
							var computedRemainingDuration = (int)Math.Round(progInfo.initialDuration - consumedDuration);
							newRemainingDuration = computedRemainingDuration < minRemainingDuration ? minRemainingDuration : computedRemainingDuration;
						}
					}

					// Only actual changes are recorded and trigger a recalculation.
					if (act.remainingDuration != newRemainingDuration)
					{
						// The delta is old minus new, so a decrease is positive.
						var delta = act.remainingDuration - newRemainingDuration;
						actOutOfBandProgressRecoveryBuffer.Add((actId, delta, isLastProgressInDay));
						act.remainingDuration = newRemainingDuration;

						// Sets the bit with value 32 only when the activity reaches zero on the
						// day's last progress; 223 is 255 minus 32, so the other branch clears
						// just that bit.
						var isFull = newRemainingDuration == 0 && isLastProgressInDay;
						act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt = isFull
							? (byte)(act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt | 32)
							: (byte)(act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 223);

						outOfBandProgressInstants.Add(new OutOfBandDurationConsumptionInstant(intervalFinish, actId, (short)delta, isLastProgressInDay));
						anyOutOfBandProgressApplied = true;
					}
				}
				// Both accumulators are emptied after being applied, so the next day starts from
				// zero.
				actDailyTotalWorkingMin.Clear();
				actDailyOutOfSequenceProgress.Clear();
			}

			// When nothing started, finished or changed, the schedule, the target finish and the
			// A/B outputs are left untouched.
			if (anyActivityTransitions || anyOutOfBandProgressApplied)
			{
				var backwardPassTarget = parameters.backwardPassTarget;
				// B is the scratch output for this calculation; A still holds the previous
				// backward pass, whose criticality is read below.
				var backwardPassOutputNext = backwardPassOutputB.contents;

				// forwardPassOutput is read after this call as the new calculation's output, for
				// the project finish, the target finish and the early dates used below.
				PriSchedulingEngine.forwardPass(scheduleInputs, engineBuffers, forwardPassOutput, false);
				PriSchedulingEngine.backwardPass(backwardPassTarget, scheduleInputs, engineBuffers, PriSchedulingEngine.Impulse.None, PriSchedulingEngine.ImpulseDataModule.empty, forwardPassOutput, backwardPassOutputNext);

				updateMaxProjectFinish(maxProjectFinish, forwardPassOutput);

				// Each affectsTasks or confirmsSnet flag below requires the target finish to have
				// moved earlier than the value stored from the previous recalculation.
				var targetFinish = getTargetFinish.Invoke(forwardPassOutput);
				earlyActuals.Clear();
				outOfBandProgresses.Clear();

				foreach (var (actId, newNormalFinish) in startingEarlyActivities)
				{
					var act = scheduleInputs.activities.rawArrayUnsafe[actId];
					// Starting transitions skip activity type code 2, and finishing ones skip code
					// 1.
					if ((act.predsOffset_activityType & 7) != 2)
					{
						// An early start affects tasks when bit 1 of the previous criticality is
						// set, or bit 2 is set and the new remaining early start is earlier than
						// the logical one; constraint codes 3 and 4 also compare against the value
						// held above the low three bits, with the sign bit masked off.
						var affectsTasks = targetFinish < currTargetFinish.contents && ((backwardPassOutputA.contents.actWeakCriticality.rawArrayUnsafe[actId].data & 1) == 1 || ((backwardPassOutputA.contents.actWeakCriticality.rawArrayUnsafe[actId].data & 2) == 2 && (act.exists_activityConstraint & 7) switch
						{
							3 => forwardPassOutput.actRemEarlyStarts.rawArrayUnsafe[actId] < Math.Max(forwardPassOutput.actLogicalEarlyStarts.rawArrayUnsafe[actId], (act.exists_activityConstraint & int.MaxValue) >> 3),
							4 => forwardPassOutput.actRemEarlyStarts.rawArrayUnsafe[actId] < forwardPassOutput.actLogicalEarlyStarts.rawArrayUnsafe[actId] || forwardPassOutput.actRemEarlyFinishes.rawArrayUnsafe[actId] < (act.exists_activityConstraint & int.MaxValue) >> 3,
							_ => forwardPassOutput.actRemEarlyStarts.rawArrayUnsafe[actId] < forwardPassOutput.actLogicalEarlyStarts.rawArrayUnsafe[actId]
						}));
						// Working minutes between now and the date the schedule had, i.e. how
						// early the transition is in working time.
						var workingMin = scheduleInputs.calendars.rawArrayUnsafe[act.calendarId].GetWorkingMinutesBetweenUnsafe(intervalFinish, newNormalFinish);
						earlyActuals.Add(new EarlyActual(actId, newNormalFinish, workingMin, true, false, affectsTasks));
					}
				}

				foreach (var (actId, newNormalFinish) in finishingEarlyActivities)
				{
					var act = scheduleInputs.activities.rawArrayUnsafe[actId];
					if ((act.predsOffset_activityType & 7) != 1)
					{
						var affectsTasks = targetFinish < currTargetFinish.contents && (backwardPassOutputA.contents.actWeakCriticality.rawArrayUnsafe[actId].data & 2) == 2;
						var workingMin = scheduleInputs.calendars.rawArrayUnsafe[act.calendarId].GetWorkingMinutesBetweenUnsafe(intervalFinish, newNormalFinish);
						// An activity with no stall entry concludes immediately.
						var isImmediateConclusion = !actMinRemainingBeforeStall.ContainsKey(actId);

						earlyActuals.Add(new EarlyActual(actId, newNormalFinish, workingMin, false, isImmediateConclusion, affectsTasks));
					}
				}

				// Progress entries use the same previous-criticality bit-2 test as early finishes.
				foreach (var (actId, delta, isLastProgress) in actOutOfBandProgressRecoveryBuffer)
				{
					var confirmsSnet = targetFinish < currTargetFinish.contents && ((backwardPassOutputA.contents.actWeakCriticality.rawArrayUnsafe[actId].data & 2) == 2);
					outOfBandProgresses.Add(new OutOfBandActivityProgress(
						actId,
						(short)delta,
						confirmsSnet,
						isLastProgress
					));
				}

				// A recalculation with nothing to report adds no event, but the swap and the
				// target update below still happen.
				if (earlyActuals.Count > 0 || outOfBandProgresses.Count > 0)
				{
					// The event id equals its index in events.
					events.Add(new SimulationEvent(
						events.Count * 1,
						intervalFinish,
						intervalFinish,
						targetFinish - currTargetFinish.contents,
						SimulationEventDetail.NewRecovery(new RecoveryDetails(
							outOfBandProgresses.Count == 0 ? Array.Empty<OutOfBandActivityProgress>() : outOfBandProgresses.ToArray(),
							earlyActuals.Count == 0 ? Array.Empty<EarlyActual>() : earlyActuals.ToArray()
						))
					));

					// Driving-path intervals are only cut at an event, so a change without an
					// event is not recorded until a later one.
					if (!areDrivingPathsEquivalent(backwardPassOutputA.contents, backwardPassOutputB.contents, scheduleInputs))
					{
						var newPaths = getDrivingPaths(scheduleInputs, backwardPassOutputB.contents);
						// Identical path arrays share one id, so drivingPaths holds each distinct
						// set once.
						var cachedDrivingPathsId = tryGetCachedDrivingPathsId(drivingPaths, newPaths, scheduleInputs);
						int currDrivingPathsId;
						if (cachedDrivingPathsId.IsSome)
						{
							currDrivingPathsId = cachedDrivingPathsId.Value;
						}
						else
						{
							// A new set's id is the index at which it is stored.
							currDrivingPathsId = drivingPaths.Count * 1;
							drivingPaths.Add(newPaths);
						}

						// The current interval ends at the event before the new one and the new
						// paths start at the new event; a negative first id marks the timeline's
						// start.
						drivingPathsSequence.Add(createDrivingPathsInterval(currDrivingPaths.contents, currDrivingPathsFirstEvtIdx.contents, events.Last().evtId - 1));
						currDrivingPaths.contents = currDrivingPathsId;
						currDrivingPathsFirstEvtIdx.contents = events.Last().evtId;
					}
				}

				// Swap so that A always holds the latest values
				var temp = backwardPassOutputA.contents;
				// After the swap, B holds the older output and is overwritten by the next backward
				// pass.
				backwardPassOutputA.contents = backwardPassOutputB.contents;
				backwardPassOutputB.contents = temp;

				// Stored only after every comparison against the previous target finish is done.
				currTargetFinish.contents = targetFinish;

				if (startingActivities.Count > 0)
				{
					// Progress spreads are set from intervalFinish, after the recalculation.
					foreach (var actId in startingActivities)
						InitializeOutOfSeqActProgress(parameters, diff, periodFinish, scheduleInputs, normalFinishesByAct, actMinRemainingBeforeStall, lastFinishMinInPeriodByCalId, actProgressInfos, intervalFinish, actId);
				}
				foreach (var actId in finishingActivities)
				{
					// A zero-remaining activity may legitimately have no stall entry, since
					// InitializeOutOfSeqActProgress skips it when its rd is 0.
					if (!actMinRemainingBeforeStall.Remove(actId) && !diff.zeroRemainingDurationActIdSetHash.Contains(actId))
					{
						throw new Exception("finishing act wasn't in actMinRemainingBeforeStall"); // Things would be wrong, so better to error and investigate
					}
				}
			}
		}

		/// <summary>
		/// The transitions that came before the last calculation had them: a start before its
		/// remaining early start, a finish before its remaining early finish, less the
		/// out-of-sequence progress of the day that the schedule has not taken in yet. Each comes
		/// with the date the schedule had.
		/// </summary>
		internal static void collectEarlyActivities(PriScheduling.ScheduleInputs<UnifiedCalendarVersion> scheduleInputs, PriScheduling.ForwardPassOutput forwardPassOutput, Dictionary<int, int> actDailyOutOfSequenceProgress,
			List<int> startingActivities, List<int> finishingActivities, HashSet<(int, int)> startingEarlyActivities, HashSet<(int, int)> finishingEarlyActivities, int intervalFinish, Unit unitVar)
		{
			foreach (var actId in startingActivities)
			{
				var normalStart = forwardPassOutput.actRemEarlyStarts.rawArrayUnsafe[actId];
				// The pair carries the schedule's start date, which is used for the working-minute
				// gap.
				if (normalStart > intervalFinish) startingEarlyActivities.Add((actId, normalStart));
			}
			foreach (var actId in finishingActivities)
			{
				var normalFinish = forwardPassOutput.actRemEarlyFinishes.rawArrayUnsafe[actId];
				var oosProgress = UtilG.tryGetValueV(actDailyOutOfSequenceProgress, actId);
				// int.MaxValue marks no finish, which is left unadjusted.
				if (oosProgress.IsSome && normalFinish < int.MaxValue)
				{
					var cal = scheduleInputs.calendars.rawArrayUnsafe[scheduleInputs.activities.rawArrayUnsafe[actId].calendarId];
					// Removes the day's out-of-sequence minutes in working time and converts back,
					// but never earlier than intervalFinish, so an activity whose progress covers
					// its finish is not counted early.
					normalFinish = Math.Max(intervalFinish, cal.ToRealTimeFinish(cal.ToWorkingTime(normalFinish) - oosProgress.Value));
				}
				if (normalFinish > intervalFinish) finishingEarlyActivities.Add((actId, normalFinish));
			}
		}

		/// <summary>
		/// Keeps the running maximum of every projectFinish seen.
		/// </summary>
		internal static void updateMaxProjectFinish(FSharpRef<int> maxProjectFinish, PriScheduling.ForwardPassOutput forwardPassOutput) =>
			maxProjectFinish.contents = Math.Max(maxProjectFinish.contents, forwardPassOutput.projectFinish);

		/// <summary>An existing unfinished activity whose start or finish drives a critical date.</summary>
		static bool isDriving(PriScheduling.ScheduleInputs<UnifiedCalendarVersion> scheduleInputs, PriScheduling.BackwardPassOutput backwardPassOutput, int actId)
		{
			var act = scheduleInputs.activities.rawArrayUnsafe[actId];
			// Requires the sign bit of exists_activityConstraint, no actual finish (int.MaxValue),
			// and the criticality's isDriving flag.
			return (act.exists_activityConstraint & int.MinValue) != 0 && act.actualFinishR == int.MaxValue && backwardPassOutput.actWeakCriticality.rawArrayUnsafe[actId].isDriving;
		}

		/// <summary>The driving paths: the driving activities, in id order.</summary>
		internal static int[] getDrivingPaths(PriScheduling.ScheduleInputs<UnifiedCalendarVersion> scheduleInputs, PriScheduling.BackwardPassOutput backwardPassOutput) =>
			Enumerable.Range(0, scheduleInputs.activities.rawArrayUnsafe.Length).Where(a => isDriving(scheduleInputs, backwardPassOutput, a)).ToArray();

		/// <summary>
		/// Compares the driving flags one activity at a time, so it matches equality of the
		/// getDrivingPaths arrays without building them; it stops at the first mismatch.
		/// </summary>
		internal static bool areDrivingPathsEquivalent(PriScheduling.BackwardPassOutput backwardPassOutputA, PriScheduling.BackwardPassOutput backwardPassOutputB, PriScheduling.ScheduleInputs<UnifiedCalendarVersion> scheduleInputs)
		{
			for (var a = 0; a < scheduleInputs.activities.rawArrayUnsafe.Length; a++)
			{
				if (isDriving(scheduleInputs, backwardPassOutputA, a) != isDriving(scheduleInputs, backwardPassOutputB, a)) return false;
			}
			return true;
		}

		/// <summary>The id of the recorded paths equal to newPaths, if any.</summary>
		internal static FSharpValueOption<int> tryGetCachedDrivingPathsId(List<int[]> drivingPaths, int[] newPaths, PriScheduling.ScheduleInputs<UnifiedCalendarVersion> scheduleInputs)
		{
			// An element-wise linear search over every recorded set.
			var id = drivingPaths.FindIndex(paths => paths.AsSpan().SequenceEqual(newPaths));
			return id < 0 ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(id);
		}

		/// <summary>Paths drivingPathsId from event first to event last; a negative event is the timeline's start.</summary>
		internal static DrivingPathsInterval createDrivingPathsInterval(int drivingPathsId, int first, int last) =>
			new DrivingPathsInterval(drivingPathsId,
				first < 0 ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(first),
				last < 0 ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(last));

		/// <summary>
		/// An activity that runs from intervalFinish: its remaining duration may not fall below the
		/// next update's before it finishes (the stall), unless it has none to run down. Unless the
		/// progress mode consumes a minute per working minute, its change toward the next update's
		/// is spread over its working time up to its reported finish, or the period's last working
		/// minute: a decrease, or under AllChanges any change (an increase is taken at once).
		/// Without a spread (no working time left, an increase under DecreasesOnly) it consumes a
		/// minute per working minute.
		/// </summary>
		internal static void InitializeOutOfSeqActProgress(SimulationParameters parameters, Customization.CustomizedDiff diff, int periodFinish, PriScheduling.ScheduleInputs<UnifiedCalendarVersion> scheduleInputs,
			Dictionary<int, int> normalFinishesByAct, Dictionary<int, int> actMinRemainingBeforeStall, UtilC.TypedIndexArray<int> lastFinishMinInPeriodByCalId, Dictionary<int, ActProgressInfo> actProgressInfos, int intervalFinish, int actId)
		{
			var act = scheduleInputs.activities.rawArrayUnsafe[actId];
			var minRemaining = diff.durations.effectiveActRemainingDurations.rawArrayUnsafe[actId];
			// The stall floor is recorded unless rd is 0 and the activity is in the zero-remaining
			// set.
			if (act.rd > 0 || !diff.zeroRemainingDurationActIdSetHash.Contains(actId)) actMinRemainingBeforeStall[actId] = minRemaining;
			var mode = parameters.ActivityProgressMode.Tag;
			// In these cases no ActProgressInfo is stored, so processIntervalFinish takes the
			// per-minute path for this activity.
			if (mode == ActivityProgressMode.Tags.DecreasesOnlyCappedToWorkingTime || (mode == ActivityProgressMode.Tags.DecreasesOnly && minRemaining > act.rd)) return;
			// The end of the spread is the reported finish when there is one, else the calendar's
			// last finish minute in the period.
			var endMin = normalFinishesByAct.TryGetValue(actId, out var finish) ? finish : lastFinishMinInPeriodByCalId.rawArrayUnsafe[act.calendarId];
			var window = scheduleInputs.calendars.rawArrayUnsafe[act.calendarId].GetWorkingMinutesBetween(intervalFinish, Math.Min(endMin, periodFinish));
			// Without working time to spread over, no rate is stored.
			if (window <= 0) return;
			// With rd 600, floor 360 and a window of 480, the rate is 0.5 per working minute; when
			// the floor is above rd the rate is negative and the floor clamp applies at once.
			actProgressInfos[actId] = new ActProgressInfo { durationRate = (double)(act.rd - minRemaining) / window, endMin = endMin, initialDuration = act.rd };
		}
	}
}
