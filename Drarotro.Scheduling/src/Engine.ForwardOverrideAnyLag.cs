/*
 * Runs a forward scheduling pass over the activities in topological order, working out each active
 * activity's remaining early start and finish from logical dates, progress, constraints and
 * calendars. The results go into the arrays in the output object, along with a status per activity
 * and the project finish. When the impulse is Forward, it also measures slack against predecessors
 * flagged as shifting, and writes pinned, on-jump and shifting state back into the impulse data.
 * It also records the smallest distances until a shifting state or a calendar jump could change,
 * so the caller can tell how far it may move before it must run the pass again. When requested,
 * ALAP finalization runs at the end.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Drarotro.Scheduling {
  public static partial class Engine {
    /// <summary>
    /// Works through the activities in topological order, so every predecessor's early dates and
    /// shifting status are already written when a successor reads them. The output arrays are both
    /// read from and written to in this single loop.
    /// </summary>
    internal static void forwardPassSDAProgressOverrideNonstandardLagCalendar<A>(
      bool finalizeALAPs,
      ScheduleInputs<A> schedule,
      ForwardPassOutput output,
      UtilFs.Collections.TypedIndexArray<InstantWithStability> prevActLateFinishes,
      Impulse impulse,
      ImpulseData impulseData) {
      // activity flag bits
      const int IsConstrained = 4;
      // Bit masks tested against each activity's packed flags byte; their names follow the field
      // name that holds them.
      const int WasStartedInFuture = 8;
      const int WasFinishedInFuture = 16;
      const int StableOnFinishMinutes = 32;
      // relationship bits: exists, ignored, hasLag, unused, isFinal, relType (2 bits), id (25 bits)
      const int RelStateMask = -1073741824;
      const int RelActive = int.MinValue;
      const int RelHasLag = 536870912;
      // The low 25 bits index per-relationship arrays such as relDrivingDates and remLags; relType
      // sits in bits 25 and 26.
      const int RelIdMask = 33554431;
      // An activity's shifting flags are tested against bits 1 and 2 together; either bit counts
      // as shifting.
      const int ShiftingBits = 6;

      var dataDate = schedule.dataDate;
      output.inputDataDate = dataDate;
      var actRemEarlyStarts = output.actRemEarlyStarts;
      var actRemEarlyFinishes = output.actRemEarlyFinishes;
      var actStatuses = output.actStatuses;
      var relDrivingDates = output.relDrivingDates;
      var remLags = schedule.remLags;
      // Clears the list left in the output by an earlier pass, because this pass does not add to
      // it.
      output.trueRemFinishesForActivitiesAffectedByP6Bug.Clear();
      bool isBackwardPass;
      bool isForwardPass;
      // The impulse picks the mode. Backward lets the shifting status widen the input windows,
      // Forward runs the slack detection, and None does neither.
      switch (impulse)
      {
        case Impulse.None:
          (isBackwardPass, isForwardPass) = (false, false);

          break;
        case Impulse.Backward:
          (isBackwardPass, isForwardPass) = (true, false);

          break;
        case Impulse.Forward:
          // The set of impulse activities is rebuilt on each forward pass and later passed to ALAP
          // finalization.
          impulseData.PseudoShiftingAlapActs.Clear();
          (isBackwardPass, isForwardPass) = (false, true);

          break;
        default:
          throw new Exception("impossible");
      }

      Dictionary<int, int> pendingCounts = impulseData.MinRemainingBeforeStall;
      UtilFs.Collections.TypedIndexArray<bool> isPinned = impulseData.EligibleForFinishImpulse;
      UtilFs.Collections.TypedIndexArray<bool> isOnJump = impulseData.IsBeingPushed;
      UtilFs.Collections.TypedIndexArray<ActShiftingStatus> actShiftingStatus = impulseData.ShiftingStatuses;
      HashSet<int> impulseActivityIds = impulseData.PseudoShiftingAlapActs;
      List<StableOnFinishMinuteSwitchback> stableOnFinishMinuteSwitchbacks = impulseData.StableOnFinishSwitchbacks;
      // These minimums start at int.MaxValue, meaning no limit, and are narrowed by each activity.
      // They are stored in impulseData only on a forward pass.
      var minUntilNextPotentialIsShiftingChange = int.MaxValue;
      var minUntilNextStartJump = int.MaxValue;
      var minUntilNextFinishJump = int.MaxValue;
      // int.MinValue marks that no unfinished or finished activity has been seen yet, which the
      // project finish fallback checks after the loop.
      var latestRemainingFinish = int.MinValue;
      var latestActualFinish = int.MinValue;

      var lastTopoIndex = schedule.topoSortedActivityIds.Length - 1;
      // Indices before activeActivityOffset are skipped, so only the active section of the
      // topological order is scheduled.
      var firstActiveTopoIndex = schedule.activeActivityOffset;
      for (var topoIndex = firstActiveTopoIndex; topoIndex <= lastTopoIndex; topoIndex++) {
        var activityId = schedule.topoSortedActivityIds[topoIndex];
        var actInputs = schedule.activities.rawArrayUnsafe[activityId];
        // The top bit of exists_activityConstraint means the activity exists. Entries without it
        // keep whatever values their output slots already hold.
        if ((actInputs.exists_activityConstraint & int.MinValue) == 0)
          continue;

        var (logicalStart, logicalFinish) =
          computeLogicalDatesSDAProgressOverrideNonstandardLagCalendar<A>(
            impulse,
            actShiftingStatus,
            schedule,
            actInputs,
            output);
        // The low three bits of these packed fields hold the activity type and the constraint
        // type.
        var actType = (ActivityType)(actInputs.predsOffset_activityType & 7);
        var constraintType = (ActivityConstraintType)(actInputs.exists_activityConstraint & 7);
        var actCal = schedule.calendars.rawArrayUnsafe[actInputs.calendarId];
        var dur = actInputs.rd;
        var flags = actInputs.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt;
        // int.MaxValue in an actual date means the activity has not started or finished.
        var isStarted = actInputs.actualStartR < int.MaxValue;
        var isFinished = actInputs.actualFinishR < int.MaxValue;
        // Shifting status affects the date windows only on a backward pass; on the other passes it
        // counts as not shifting.
        var isShifting = isBackwardPass
                         && (actShiftingStatus.rawArrayUnsafe[actInputs.id].ShiftingFlags & ShiftingBits) != 0;

        // int.MinValue is a sentinel for a date already fixed by actuals. A negative earlyFinish
        // sends the activity to the started-but-unfinished window path below.
        var earlyStart = isStarted ? int.MinValue : logicalStart;
        var earlyFinish = isFinished ? int.MinValue : logicalFinish;

        // progress
        if (actType == ActivityType.FinishMilestone) {
          int milestone;
          if (isFinished) {
            // An actual date flagged as recorded in the future is replaced by the period start
            // data date.
            var actualFinish = (flags & WasFinishedInFuture) != 0
              ? schedule.periodStartDataDate
              : actInputs.actualFinishR;
            // A finished milestone never lands before its logical finish. Unfinished milestones
            // are held at the data date or later and moved to a valid calendar boundary.
            milestone = Math.Max(earlyFinish, actualFinish);
          } else
            milestone = actCal.ShiftToNextStartOrFinish(Math.Max(earlyFinish, dataDate));

          earlyStart = milestone;
          earlyFinish = milestone;
        } else if (earlyFinish >= 0) {
          if (isFinished) {
            var actualStart = (flags & WasStartedInFuture) != 0
              ? schedule.periodStartDataDate
              : actInputs.actualStartR;
            // For finished activities, both dates are pushed to at least their actuals. The finish
            // also stays no earlier than the start, so a sentinel finish of int.MinValue still
            // ends up at or after earlyStart.
            var actualFinish = (flags & WasFinishedInFuture) != 0
              ? schedule.periodStartDataDate
              : actInputs.actualFinishR;
            (earlyStart, earlyFinish) =
              (Math.Max(earlyStart, actualStart),
                Math.Max(Math.Max(earlyStart, earlyFinish), actualFinish));
          } else
            (earlyStart, earlyFinish) = ComputeBackwardInputWindow(dataDate, actInputs, actCal, dur, isShifting, earlyStart, earlyFinish, null);
        } else
          (earlyStart, earlyFinish) = new SchedulePeriodWindow<A>(schedule, dataDate, earlyStart, actInputs, actCal, dur, isShifting).Invoke(null);

        // constraints
        if ((flags & IsConstrained) != 0
            && (!isStarted
                || constraintType == ActivityConstraintType.MandatoryStart
                || constraintType == ActivityConstraintType.MandatoryFinish)) {
          // Bits 3 to 30 hold the constraint date. Masking with int.MaxValue drops the exists bit
          // before the shift by 3 removes the type bits.
          var constraintDate = (actInputs.exists_activityConstraint & int.MaxValue) >> 3;
          switch (constraintType) {
            case ActivityConstraintType.MandatoryStart:
            // Start On Or After applies only when it is later than the early start; a Start On
            // (mandatory start) always applies.
            case ActivityConstraintType.StartOnOrAfter when constraintDate > earlyStart: {
              // A constraint date earlier than the data date is raised to the data date.
              var feasibleStart = Math.Max(constraintDate, dataDate);
              var feasibleStartWD = actCal.ToWorkingTime(feasibleStart);
              // The start is placed at the finish edge of its working minute when shifting, at the
              // next start-or-finish boundary when stable on finish minutes, and at the start edge
              // otherwise.
              var start = isShifting
                ? actCal.ToRealTimeFinish(feasibleStartWD)
                : (flags & StableOnFinishMinutes) != 0
                  ? actCal.ShiftToNextStartOrFinish(feasibleStart)
                  : actCal.ToRealTimeStart(feasibleStartWD);
              // The finish is duration working minutes after the feasible start, and never before
              // the chosen start. A zero-duration activity therefore finishes exactly at its
              // start.
              earlyFinish = Math.Max(start, actCal.ToRealTimeFinish(feasibleStartWD + dur));
              earlyStart = start;

              break;
            }
            case ActivityConstraintType.MandatoryFinish:
              if (actType == ActivityType.FinishMilestone) {
                // A finish milestone under a mandatory finish is set directly to the constraint
                // date, held at the data date or later. Other types get their window from the data
                // date helper.
                var milestone = actCal.ShiftToNextStartOrFinish(Math.Max(constraintDate, dataDate));
                earlyStart = milestone;
                earlyFinish = milestone;
              } else
                (earlyStart, earlyFinish) = new DataDateWindow(dataDate, actInputs, actCal, dur, isShifting, constraintDate).Invoke(null);

              break;
            case ActivityConstraintType.FinishOnOrAfter: {
              var constraintFinishWD = actCal.ToWorkingTime(constraintDate);
              int start;
              if (actType == ActivityType.FinishMilestone)
                start = actCal.ShiftToNextStartOrFinish(constraintDate);
              else {
                // The start is worked back from the constraint finish by the duration, in working
                // time. For example, a constraint at working minute 50 with duration 80 gives -30,
                // which is clamped to 0.
                var startWD = constraintFinishWD - dur;
                // A finish-on-or-after date earlier than the duration allows is clamped to working time
                // zero instead of a negative start.
                start = startWD < 0
                  ? 0
                  : isShifting || (flags & StableOnFinishMinutes) != 0
                    ? actCal.ToRealTimeFinish(startWD)
                    : actCal.ToRealTimeStart(startWD);
              }

              // The finish is kept at or after the start, so the constrained pair never inverts.
              var finish = Math.Max(start, actCal.ToRealTimeFinish(constraintFinishWD));
              // Finish On Or After only moves dates later, never earlier.
              if (finish > earlyFinish) {
                earlyStart = start;
                earlyFinish = finish;
              }

              break;
            }
          }
        }

        // impulse: detect dates driven without slack by shifting predecessors
        if (isForwardPass) {
          // Finished activities can never pin. A started one can pin only when its pending count
          // is zero, and a not-started one always can.
          var mayPin = isFinished
            ? false
            : isStarted
              ? pendingCounts[actInputs.id] == 0
              : true;
          // Drivers are checked only for unfinished activities that lack a mandatory constraint.
          // Mandatory dates are not driven by predecessors.
          var checkDrivers = !isFinished
                             && ((flags & IsConstrained) == 0
                                 || (constraintType != ActivityConstraintType.MandatoryStart
                                     && constraintType != ActivityConstraintType.MandatoryFinish));
          var startsAtDataDate = earlyStart == dataDate && mayPin;
          var pinnedAtDataDate = startsAtDataDate;
          var startSlack = int.MaxValue;
          var finishSlack = int.MaxValue;
          // The predecessor list is read once and reused for the recheck below.
          var preds = Helpers.getActivityPredecessorRelationships<A>(schedule, actInputs);
          if (checkDrivers)
            for (var k = 0; k < preds.Length; k++) {
              var rel = preds[k];
              var relFlags = rel.exists_ignored_hasLag_unused_isFinal_relType_id;
              // Only active relationships whose predecessor is currently flagged as shifting take
              // part in the slack calculation.
              if ((relFlags & RelStateMask) != RelActive)
                continue;
              if ((actShiftingStatus.rawArrayUnsafe[rel.relatedId].ShiftingFlags & ShiftingBits) == 0)
                continue;

              var relIndex = relFlags & RelIdMask;
              var drivingDate = relDrivingDates.rawArrayUnsafe[relIndex];
              var predInputs = schedule.activities.rawArrayUnsafe[rel.relatedId];
              var lag = remLags.rawArrayUnsafe[relIndex];
              var relType = (relFlags >> 25) & 3;
              // Each relationship compares the predecessor date with one successor date.
              // Relationships whose controlling date is already fixed by actuals give the slack
              // int.MaxValue, which never drives.
              var (lagAligned, slack) = relType switch {
                // finish to start
                0 => isStarted
                  ? (false, int.MaxValue)
                  : slackTo(schedule, actInputs, predInputs, lag, drivingDate,
                    actRemEarlyFinishes.rawArrayUnsafe[rel.relatedId], earlyStart, true),
                // start to start
                1 => predInputs.actualStartR < int.MaxValue || isStarted
                  ? (false, int.MaxValue)
                  : slackTo(schedule, actInputs, predInputs, lag, drivingDate,
                    actRemEarlyStarts.rawArrayUnsafe[rel.relatedId], earlyStart, true),
                // finish to finish
                2 => slackTo(schedule, actInputs, predInputs, lag, drivingDate,
                  actRemEarlyFinishes.rawArrayUnsafe[rel.relatedId], earlyFinish, true),
                // start to finish
                _ => predInputs.actualStartR < int.MaxValue
                  ? (false, int.MaxValue)
                  : slackTo(schedule, actInputs, predInputs, lag, drivingDate,
                    actRemEarlyStarts.rawArrayUnsafe[rel.relatedId], earlyFinish, false),
              };

              // When the lag lands exactly on the predecessor date, the distance to the lag
              // calendar's next nonworking period limits how far the next jump can move. Positive
              // lags limit finish jumps and negative lags limit start jumps.
              if ((relFlags & RelHasLag) != 0 && lagAligned && lag != 0) {
                var lagCal = lagCalendar(schedule, predInputs, actInputs);
                if (lag > 0)
                  minUntilNextFinishJump = Math.Min(minUntilNextFinishJump,
                    lagCal.GetRealTimeDistanceToNextNonworkingPeriod(drivingDate));
                else
                  minUntilNextStartJump = Math.Min(minUntilNextStartJump,
                    lagCal.GetRealTimeDistanceToNextNonworkingPeriodForPotentialNegative(drivingDate));
              }

              // Finish-to-start and start-to-start relationships drive the start; the others drive
              // the finish.
              if (relType == 0 || relType == 1)
                startSlack = Math.Min(startSlack, slack);
              else
                finishSlack = Math.Min(finishSlack, slack);
            }

          // This records whether the first measurement, taken before any snapping, found a
          // zero-slack driver; the pin rules below use it.
          var drivenWithoutSlack = startSlack == 0 || finishSlack == 0;
          int newStart;
          int newFinish;
          if (startSlack == 0 || finishSlack == 0 || pinnedAtDataDate) {
            // A driven or pinned finish is snapped onto the start edge of its working minute,
            // taken from its working-time value.
            var snappedFinish = actCal.ToRealTimeStart(actCal.ToWorkingTimeUnsafe(earlyFinish));
            if (actType == ActivityType.FinishMilestone)
              (newStart, newFinish) = (snappedFinish, snappedFinish);
            else if ((flags & StableOnFinishMinutes) != 0) {
              // Masking with 223 clears only the StableOnFinishMinutes bit (32) in the activity's
              // stored flags. Each switch is logged with the data date so it can be undone later.
              actInputs.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt =
                (byte)(flags & 223u);
              stableOnFinishMinuteSwitchbacks.Add(new StableOnFinishMinuteSwitchback(dataDate, actInputs.id));
              (newStart, newFinish) =
                (actCal.ToRealTimeStart(actCal.ToWorkingTimeUnsafe(earlyStart)), snappedFinish);
            } else
              (newStart, newFinish) = (earlyStart, snappedFinish);
          } else
            (newStart, newFinish) = (earlyStart, earlyFinish);

          // When snapping moved a date, the slack measured against the old date no longer holds,
          // so it is reset and measured again against the new date.
          var startMoved = earlyStart != newStart;
          var finishMoved = earlyFinish != newFinish;
          if (finishMoved || startMoved) {
            pinnedAtDataDate = newStart == dataDate && mayPin;
            if (startMoved)
              startSlack = int.MaxValue;
            if (finishMoved)
              finishSlack = int.MaxValue;
            if (checkDrivers) {
              var isMilestone = actType == ActivityType.StartMilestone
                                || actType == ActivityType.FinishMilestone;
              // For milestones the start and the finish are one point, so both sides are always
              // rechecked and the two slacks are merged below.
              var (recheckStart, recheckFinish) = isMilestone ? (true, true) : (startMoved, finishMoved);
              for (var k = 0; k < preds.Length; k++) {
                var rel = preds[k];
                var relFlags = rel.exists_ignored_hasLag_unused_isFinal_relType_id;
                if ((relFlags & RelStateMask) != RelActive)
                  continue;
                if ((actShiftingStatus.rawArrayUnsafe[rel.relatedId].ShiftingFlags & ShiftingBits) == 0)
                  continue;

                var relIndex = relFlags & RelIdMask;
                var drivingDate = relDrivingDates.rawArrayUnsafe[relIndex];
                var predInputs = schedule.activities.rawArrayUnsafe[rel.relatedId];
                var lag = remLags.rawArrayUnsafe[relIndex];
                switch ((relFlags >> 25) & 3) {
                  case 0:
                    // The skip rules repeat those of the first measurement, but only the slack is
                    // kept here and lag alignment is not checked again.
                    if (recheckStart && !isStarted)
                      startSlack = Math.Min(startSlack,
                        slackTo(schedule, actInputs, predInputs, lag, drivingDate,
                          actRemEarlyFinishes.rawArrayUnsafe[rel.relatedId], newStart, true).slack);

                    break;
                  case 1:
                    if (recheckStart && !isStarted && predInputs.actualStartR >= int.MaxValue)
                      startSlack = Math.Min(startSlack,
                        slackTo(schedule, actInputs, predInputs, lag, drivingDate,
                          actRemEarlyStarts.rawArrayUnsafe[rel.relatedId], newStart, true).slack);

                    break;
                  case 2:
                    if (recheckFinish)
                      finishSlack = Math.Min(finishSlack,
                        slackTo(schedule, actInputs, predInputs, lag, drivingDate,
                          actRemEarlyFinishes.rawArrayUnsafe[rel.relatedId], newFinish, true).slack);

                    break;
                  default:
                    if (recheckFinish && predInputs.actualStartR >= int.MaxValue)
                      finishSlack = Math.Min(finishSlack,
                        slackTo(schedule, actInputs, predInputs, lag, drivingDate,
                          actRemEarlyStarts.rawArrayUnsafe[rel.relatedId], newFinish, false).slack);

                    break;
                }
              }

              if (isMilestone) {
                var milestoneSlack = Math.Min(startSlack, finishSlack);
                startSlack = milestoneSlack;
                finishSlack = milestoneSlack;
              }
            }
          }

          // This is the slack after the recheck, as opposed to drivenWithoutSlack, which was taken
          // before it.
          var noSlack = startSlack == 0 || finishSlack == 0;
          bool pinned;
          // Pinned when the activity starts and finishes at the data date and nothing drives it.
          // Otherwise, a pin at the data date holds only while the early finish is no later than
          // the previous late finish.
          if (earlyFinish == dataDate && startsAtDataDate && !drivenWithoutSlack)
            pinned = true;
          else if (pinnedAtDataDate && !noSlack && !drivenWithoutSlack)
            pinned = LanguagePrimitives.HashCompare.GenericLessOrEqualIntrinsic(
              InstantWithStability.CreateNoMaxValueStable(earlyFinish),
              prevActLateFinishes.rawArrayUnsafe[actInputs.id]);
          else
            pinned = false;

          var minSlack = Math.Min(startSlack, finishSlack);
          // An activity counts as potentially shifting when a predecessor drives it with zero
          // slack or it is pinned at the data date.
          var isPotentiallyShifting = minSlack == 0 || pinnedAtDataDate;
          bool startShifting;
          bool finishShifting;
          // Finished non-milestones take start and finish shifting apart. A zero-length span whose
          // start is driven also shifts its finish.
          if (isFinished && actType != ActivityType.StartMilestone && actType != ActivityType.FinishMilestone) {
            startShifting = startSlack == 0;
            finishShifting = finishSlack == 0 || (startSlack == 0 && newStart == newFinish);
          } else
            (startShifting, finishShifting) = (isPotentiallyShifting, isPotentiallyShifting);

          // These per-activity results are written for every activity the forward pass reaches, so
          // the next pass reads this pass's values and not stale ones.
          isPinned.rawArrayUnsafe[actInputs.id] = pinned;
          actShiftingStatus.rawArrayUnsafe[actInputs.id] = new ActShiftingStatus(startShifting, finishShifting, false);
          isOnJump.rawArrayUnsafe[actInputs.id] = minSlack == 0;
          // A zero slack is already driving and cannot change sooner, so only positive slack
          // narrows the distance to the next shifting change.
          minUntilNextPotentialIsShiftingChange = Math.Min(minUntilNextPotentialIsShiftingChange,
            minSlack == 0 ? int.MaxValue : minSlack);
          // For a shifting activity, the next nonworking period after its new dates limits how far
          // the next jump can move. Milestones use only their single relevant date.
          if (isPotentiallyShifting)
            switch (actType) {
              case ActivityType.StartMilestone:
                minUntilNextStartJump = Math.Min(minUntilNextStartJump,
                  actCal.GetRealTimeDistanceToNextNonworkingPeriod(newStart));

                break;
              case ActivityType.FinishMilestone:
                minUntilNextFinishJump = Math.Min(minUntilNextFinishJump,
                  actCal.GetRealTimeDistanceToNextNonworkingPeriod(newFinish));

                break;
              default:
                minUntilNextStartJump = Math.Min(minUntilNextStartJump,
                  actCal.GetRealTimeDistanceToNextNonworkingPeriod(newStart));
                minUntilNextFinishJump = Math.Min(minUntilNextFinishJump,
                  actCal.GetRealTimeDistanceToNextNonworkingPeriod(newFinish));

                break;
            }

          earlyStart = newStart;
          earlyFinish = newFinish;
        }

        // The dates are stored before later activities in the topological order read them as
        // predecessor dates.
        actRemEarlyStarts.rawArrayUnsafe[actInputs.id] = earlyStart;
        actRemEarlyFinishes.rawArrayUnsafe[actInputs.id] = earlyFinish;
        if (isFinished) {
          actStatuses.rawArrayUnsafe[actInputs.id] = ActivityStatus.Completed;
          // Finished activities add to the latest actual finish, and unfinished ones to the latest
          // remaining finish.
          latestActualFinish = Math.Max(latestActualFinish, actInputs.actualFinishR);
        } else {
          actStatuses.rawArrayUnsafe[actInputs.id] = isStarted ? ActivityStatus.InProgress : ActivityStatus.NotStarted;
          latestRemainingFinish = Math.Max(latestRemainingFinish, earlyFinish);
        }
      }

      // The latest remaining finish wins. Without any unfinished activity the latest actual finish
      // is used, and with neither the data date is used.
      output.projectFinish = latestRemainingFinish != int.MinValue
        ? latestRemainingFinish
        : latestActualFinish != int.MinValue
          ? latestActualFinish
          : dataDate;
      // Without ALAP finalization, the post-ALAP finish simply equals the project finish.
      if (finalizeALAPs)
        doALAPFinalizationAlternate<A>(schedule, isForwardPass, impulseActivityIds, output);
      else
        output.postALAPProjectFinish = output.projectFinish;

      // Jump distances are handed back only on a forward pass, since only that pass measured them.
      if (isForwardPass) {
        impulseData.minUntilNextPotentialIsShiftingChange = minUntilNextPotentialIsShiftingChange;
        impulseData.minUntilNextStartJump = minUntilNextStartJump;
        impulseData.minUntilNextFinishJump = minUntilNextFinishJump;
      }

      // Picks the calendar that measures a relationship's lag, following the schedule's lag
      // calendar mode.
      static Calendars.ProcessedCalendar lagCalendar(
        ScheduleInputs<A> schedule,
        ActivityInputs predInputs,
        ActivityInputs succInputs) {
        switch (schedule.lagCalendarMode) {
          case LagCalendarMode.Predecessor:
            return schedule.calendars.rawArrayUnsafe[predInputs.calendarId];
          case LagCalendarMode.Successor:
            return schedule.calendars.rawArrayUnsafe[succInputs.calendarId];
          case LagCalendarMode.TwentyFourHour:
            return schedule.calendar24hr;
          case LagCalendarMode.ProjectDefault:
            return schedule.calendars.rawArrayUnsafe[schedule.projectDefaultCalId.Value];
          default:
            throw new Exception("impossible");
        }
      }

      // Measures how far the successor date sits beyond the point where a lagged predecessor would
      // start driving it. The result is zero when it is driven exactly and negative when it is
      // violated.
      static (bool lagAligned, int slack) slackTo(
        ScheduleInputs<A> schedule,
        ActivityInputs succInputs,
        ActivityInputs predInputs,
        int lag,
        int drivingDate,
        int predDate,
        int successorDate,
        bool potentialNegativeStart) {
        // With no lag the slack is plain real time. For example, a driving date of 100 and a
        // successor date of 130 give a slack of 30.
        if (lag == 0)
          return (true, successorDate - drivingDate);

        var lagCal = lagCalendar(schedule, predInputs, succInputs);
        // The gap is the lag calendar date found by stepping back the lag in working time from the
        // driving date, minus the predecessor's own date. A gap of zero means the lag lines up
        // exactly.
        var gap = lagCal.ToRealTimeStart(lagCal.ToWorkingTimeForPotentialNegative(drivingDate) - lag) - predDate;
        var between = potentialNegativeStart
          ? lagCal.GetWorkingMinutesBetweenForPotentialNegativeStart(drivingDate, successorDate)
          : lagCal.GetWorkingMinutesBetween(drivingDate, successorDate);
        // The slack adds the gap to the working minutes from the driving date to the successor
        // date.
        return (gap == 0, gap + between);
      }
    }
  }
}
