/*
 * Runs one activity's step of a backward scheduling pass. It walks the activity's contiguous run
 * of successor relationships, starting at succsOffset and stopping after the entry flagged as
 * final. For each relationship it records a total float and a driving flag. It also accumulates
 * late-date candidates, free floats and weak-criticality flags, kept separately for relationships
 * tied to the activity's start and to its finish. An unstarted ALAP activity may then be shifted
 * later before its early dates are read. The activity's late dates, floats, weak criticality,
 * backward remaining start and cutoff are then written in one of three branches: the target
 * activity, another activity while a target is set, or no target, where the project finish also
 * bounds the results. The values read for a successor come from the same backward-output and
 * buffer arrays this method fills for each activity id.
 */
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Drarotro.Scheduling {
  using System;

  public static partial class Engine {
    /// <summary>
    /// When targetActivityId has a value, the method takes the targeted branches below instead of
    /// the project-finish branch. isForwardImpulse and pseudoShiftingActsOutput are only passed on
    /// to shiftActivityAndTrackPseudoShifting.
    /// </summary>
    internal static void backwardPassProcessActivitySDARetainedLogic<a>(
    FSharpValueOption<int> targetActivityId, ScheduleInputs<a> schedule,
    ScheduleCalculationBuffers buffers, bool isForwardImpulse,
    HashSet<int> pseudoShiftingActsOutput, ForwardPassOutput forwardOutput,
    BackwardPassOutput backwardOutput, ActivityInputs activity) {
      // Bit layout of a relationship word: the low 25 bits hold the relationship id, and bits
      // 25–26 hold the relationship type (read at the rType1 line). Bit 27 marks the activity's
      // last successor entry, bit 29 says a lag is stored, bit 30 marks it ignored, and the sign
      // bit marks it as existing.
      const int relIdMask = 0x1FFFFFF;
      const int relIsFinalBit = 1 << 27;
      const int relHasLagBit = 1 << 29;
      const int relIgnoredBit = 1 << 30;
      const int relExistsBit = int.MinValue;

      // Returns x only when it is strictly less than y under F# generic comparison, so on a tie y
      // is returned.
      static InstantWithStability minInstant(InstantWithStability x, InstantWithStability y) =>
        LanguagePrimitives.HashCompare.GenericLessThanIntrinsic<InstantWithStability>(x, y) ? x : y;

      // These locals alias the output arrays, so every write through them updates forwardOutput,
      // backwardOutput or buffers directly.
      var activityEarlyStarts = forwardOutput.actRemEarlyStarts;
      var activityEarlyFinishes = forwardOutput.actRemEarlyFinishes;
      var areRelationshipDrivingDatesActive = forwardOutput.relDrivingDateIsActive;
      var activityLogicalLateStarts = backwardOutput.actLogicalLateStarts;
      var activityRemLateStarts = backwardOutput.actRemLateStarts;
      var activityRemLateFinishes = backwardOutput.actRemLateFinishes;
      var isActivityTotalFloatDrivenByProjectFinish = backwardOutput.actTotalFloatDrivenByProjectFinish;
      var activityStartTotalFloats = backwardOutput.actStartTotalFloats;
      var activityFinishTotalFloats = backwardOutput.actFinishTotalFloats;
      var activityWeakCriticality = backwardOutput.actWeakCriticality;
      var actStartWeakCriticalityCutoff = backwardOutput.actStartWeakCriticalityCutoff;
      var activityBackwardRemStarts = buffers.actBackwardRemStarts;
      var areRelationshipsDriving = backwardOutput.relIsDriving;
      var relTotalFloats = backwardOutput.relTotalFloat;
      var relationshipDrivingDates = forwardOutput.relDrivingDates;
      var relRemLags = schedule.remLags;
      var calendarOfActivity = schedule.calendars.rawArrayUnsafe[activity.calendarId];
      // int.MaxValue means no start-side successor has contributed yet; each start-side
      // relationship lowers these by taking a minimum.
      var actLogicalLate = int.MaxValue;
      var actRemLate = int.MaxValue;

      // actLLstart gathers lagged late dates from start-side relationships (SS, SF), and
      // actLRstart gathers them from finish-side ones (FS, FF). MaxValue means no contribution.
      var actLLstart = InstantWithStability.MaxValue;
      var actLRstart = InstantWithStability.MaxValue;
      var startWeaklyCritical = false;
      var finishWeaklyCritical = false;
      var startWeaklyCriticalActive = false;
      var finishWeaklyCriticalActive = false;
      var minStartFloat = int.MaxValue;
      var minFinishFloat = int.MaxValue;
      // A negative offset means the activity has no successors, so the loop body never runs and
      // every accumulator keeps its sentinel.
      var relSuc = activity.succsOffset >= 0;
      var relIndex = activity.succsOffset;

      while (relSuc) {
        var succRelationship = schedule.successorRelationships[relIndex];
        var relBits = succRelationship.exists_ignored_hasLag_unused_isFinal_relType_id;
        var relId = relBits & relIdMask;

        // True only when the exists bit is set and the ignored bit is clear. Any other entry gets
        // infinite float and is marked non-driving in the else branch.
        if ((relBits & (relExistsBit | relIgnoredBit)) == relExistsBit) {
          var relRelatedActivityIndex = succRelationship.relatedId;
          var successorActivity = schedule.activities.rawArrayUnsafe[relRelatedActivityIndex];
          var successorConstraint = (ActivityConstraintType)(successorActivity.exists_activityConstraint & 7);

          // A successor with a mandatory constraint adds nothing to late dates, floats or
          // criticality. Only its relationship outputs are reset.
          if (successorConstraint == ActivityConstraintType.MandatoryStart || successorConstraint == ActivityConstraintType.MandatoryFinish) {

            // ignore successors with a mandatory start or finish.
            relTotalFloats.rawArrayUnsafe[relId] = int.MaxValue;
            areRelationshipsDriving.rawArrayUnsafe[relId] = false;
          } else {
            var successorCalendar =
              schedule.calendars.rawArrayUnsafe[successorActivity.calendarId];

            // For milestones the relationship is rewritten to the side the milestone has. A start
            // milestone turns FS into SS and FF into SF; a finish milestone turns SS into FS and
            // SF into FF. Other types pass unchanged.
            var acType = (ActivityType)(activity.predsOffset_activityType & 7);
            var rType1 = (RelationshipType)((relBits >> 25) & 3);

            var rType = acType == ActivityType.StartMilestone ?
              (rType1 == RelationshipType.FinishToStart ?
                RelationshipType.StartToStart :
                (rType1 == RelationshipType.FinishToFinish ?
                  RelationshipType.StartToFinish : rType1)) :
              (acType == ActivityType.FinishMilestone ?
                (rType1 == RelationshipType.StartToStart ?
                  RelationshipType.FinishToStart :
                  (rType1 == RelationshipType.StartToFinish ?
                    RelationshipType.FinishToFinish :
                    rType1)) : rType1);

            int relatedDate;
            InstantWithStability relatedLate;
            int relatedCutoff;
            // FS and SS tie to the successor's start. The related date is the successor's backward
            // remaining start, and the late date is the earlier of its remaining and logical late
            // starts.
            switch (rType) {
              case RelationshipType.FinishToStart:
              case RelationshipType.StartToStart: {
                  relatedDate = activityBackwardRemStarts.rawArrayUnsafe[relRelatedActivityIndex];

                  var rs = activityRemLateStarts.rawArrayUnsafe[relRelatedActivityIndex];
                  var ls = activityLogicalLateStarts.rawArrayUnsafe[relRelatedActivityIndex];

                  relatedLate = minInstant(rs, ls);
                  relatedCutoff = actStartWeakCriticalityCutoff.rawArrayUnsafe[relRelatedActivityIndex];

                  break;
                }
              // FF and SF tie to the successor's finish and use its early and remaining late
              // finish. A cutoff exists only when bit 0 of its weak criticality is set and it is
              // unstarted, or when bit 1 is set. The early finish is then normalized through
              // working time to its finish-side real time; otherwise the cutoff is int.MaxValue.
              default: {
                  var earlyFinish = activityEarlyFinishes.rawArrayUnsafe[relRelatedActivityIndex];

                  var weakness = activityWeakCriticality.rawArrayUnsafe[relRelatedActivityIndex];

                  var hasProperCandidate =
                    ((weakness.data & 1) == 1 && successorActivity.actualStartR >= int.MaxValue)
                    || (weakness.data & 2) == 2;

                  relatedDate = earlyFinish;
                  relatedLate = activityRemLateFinishes.rawArrayUnsafe[relRelatedActivityIndex];
                  relatedCutoff =
                    hasProperCandidate ? successorCalendar.ToRealTimeFinishUnsafe(
                      successorCalendar.ToWorkingTimeUnsafe(earlyFinish)) : int.MaxValue;

                  break;
                }
            }

            InstantWithStability withLagAdded;

            // The lag is removed in working time on the calendar chosen by lagCalendarMode. For
            // example, a late date at working minute 600 with lag 120 becomes working minute 480,
            // clamped at 0. A zero lag or a missing late date passes through unchanged.
            if ((relBits & relHasLagBit) != 0) {
              var lag = relRemLags.rawArrayUnsafe[relId];
              if (lag == 0 || relatedLate.IsMaxValue) {
                withLagAdded = relatedLate;
              } else {
                Calendars.ProcessedCalendar calOfLag;
                switch (schedule.lagCalendarMode) {
                  case LagCalendarMode.PREDECESSOR_ACTIVITY: {
                      calOfLag = schedule.calendars.rawArrayUnsafe[activity.calendarId];
                      break;
                    }
                  case LagCalendarMode.SUCCESSOR_ACTIVITY: {
                      calOfLag = schedule.calendars.rawArrayUnsafe[successorActivity.calendarId];
                      break;
                    }
                  case LagCalendarMode.CALENDAR_24_7: {
                      calOfLag = schedule.calendar24hr;
                      break;
                    }
                  case LagCalendarMode.SPECIFIC_CALENDAR: {
                      calOfLag = schedule.calendars.rawArrayUnsafe[
                        schedule.projectCalendarId.Value
                      ];
                      break;
                    }

                  default:
                    // Any lagCalendarMode outside the four handled values throws.
                    throw new Exception("impossible");
                }

                var workingPosSuc = calOfLag.ToWorkingTime(relatedLate.Instant);

                var workingPosLagged = workingPosSuc - lag;
                var workingPosLagged2 = 0 < workingPosLagged ? workingPosLagged : 0;

                // With a negative lag, the result is converted as a stable start only if the late
                // date was stable and sat exactly on a working start; otherwise it is an unstable
                // finish-side time.
                if (lag < 0) {
                  withLagAdded =
                    relatedLate.IsStable && calOfLag.ToRealTimeStartUnsafe(workingPosSuc) == relatedLate.Instant ?
                    InstantWithStability.CreateNoMaxValue(calOfLag.ToRealTimeStart(workingPosLagged2), true) :
                    InstantWithStability.CreateNoMaxValue(calOfLag.ToRealTimeFinish(workingPosLagged2), false);
                } else if (relatedLate.IsStable) {
                  // A stable late date with a positive lag stays stable and is placed at the
                  // start-side real time of the lagged position.
                  withLagAdded = InstantWithStability.CreateNoMaxValue(calOfLag.ToRealTimeStart(workingPosLagged2), true);
                } else {
                  // An unstable late date is placed finish-side. It becomes stable when the
                  // original instant was not exactly the finish-side image of its own working
                  // position.
                  withLagAdded = InstantWithStability.CreateNoMaxValue(calOfLag.ToRealTimeFinish(workingPosLagged2),
                    calOfLag.ToRealTimeFinishUnsafe(workingPosSuc) != relatedLate.Instant);
                }
              }
            } else {
              withLagAdded = relatedLate;
            }

            var succEffective = withLagAdded;

            var drivingDate = relationshipDrivingDates.rawArrayUnsafe[relId];

            // The relationship is driving when the successor calendar counts zero or negative
            // working minutes from the driving date to the successor's related date, meaning no
            // gap.
            areRelationshipsDriving.rawArrayUnsafe[relId] =
              successorCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(drivingDate, relatedDate) <= 0;

            // Finish-side relationships update the finish accumulators. Free float is counted on
            // this activity's calendar from the driving date to the related date, and total float
            // runs to the late instant, or is infinite when there is none.
            if (rType == RelationshipType.FinishToStart || rType == RelationshipType.FinishToFinish) {
              actLRstart = minInstant(actLRstart, succEffective);

              var freeFloat = calendarOfActivity.GetWorkingMinutesBetweenForPotentialNegativeStart(drivingDate, relatedDate);
              var totalFloat = relatedLate.IsMaxValue ? int.MaxValue :
                calendarOfActivity.GetWorkingMinutesBetweenForPotentialNegativeStart(drivingDate, relatedLate.Instant);

              minFinishFloat = minFinishFloat < freeFloat ? minFinishFloat : freeFloat;

              // The relationship makes the finish weakly critical when the driving date reaches
              // the successor's cutoff; an int.MaxValue cutoff only matches an int.MaxValue
              // driving date. The active flag also requires the relationship's driving date to be
              // active.
              var withinCutoff = drivingDate >= relatedCutoff;
              finishWeaklyCritical = finishWeaklyCritical || withinCutoff;
              finishWeaklyCriticalActive = finishWeaklyCriticalActive ||
                (withinCutoff && areRelationshipDrivingDatesActive.rawArrayUnsafe[relId]);

              relTotalFloats.rawArrayUnsafe[relId] = totalFloat;
            } else if (rType == RelationshipType.StartToStart
              && schedule.ignoreRetainedLogicForStartToStart
              && activity.actualStartR < int.MaxValue) {
              // A started activity's SS relationship gets infinite float and feeds no accumulator
              // when the schedule option is set. Its driving flag was still written above.
              relTotalFloats.rawArrayUnsafe[relId] = int.MaxValue;
            } else {
              // The remaining start-side relationships use the related date and the cutoff, each
              // moved back by the lag on this activity's calendar. The related date is placed
              // start-side and the cutoff finish-side. MaxValue values, or a zero lag, pass
              // through unshifted.
              var lag = (relBits & relHasLagBit) != 0 ? relRemLags.rawArrayUnsafe[relId] : 0;

              var logicalLate = lag != 0 && relatedDate != int.MaxValue ?
                calendarOfActivity.ToRealTimeStartForPotentialNegative(
                  calendarOfActivity.ToWorkingTime(relatedDate) - lag) :
                relatedDate;
              actLogicalLate = actLogicalLate < logicalLate ? actLogicalLate : logicalLate;

              var remLate = lag != 0 && relatedCutoff != int.MaxValue ?
                calendarOfActivity.ToRealTimeFinishForPotentialNegative(
                  calendarOfActivity.ToWorkingTime(relatedCutoff) - lag) :
                relatedCutoff;
              actRemLate = actRemLate < remLate ? actRemLate : remLate;

              actLLstart = minInstant(actLLstart, succEffective);

              var freeFloat = calendarOfActivity.GetWorkingMinutesBetweenForPotentialNegativeStart(drivingDate, relatedDate);
              var totalFloat = relatedLate.IsMaxValue ? int.MaxValue :
                calendarOfActivity.GetWorkingMinutesBetweenForPotentialNegativeStart(drivingDate, relatedLate.Instant);

              minStartFloat = minStartFloat < freeFloat ? minStartFloat : freeFloat;

              var withinCutoff = drivingDate >= relatedCutoff;
              startWeaklyCritical = startWeaklyCritical || withinCutoff;
              startWeaklyCriticalActive = startWeaklyCriticalActive ||
                (withinCutoff && areRelationshipDrivingDatesActive.rawArrayUnsafe[relId]);

              relTotalFloats.rawArrayUnsafe[relId] = totalFloat;
            }
          }
        } else {
          relTotalFloats.rawArrayUnsafe[relId] = int.MaxValue;
          areRelationshipsDriving.rawArrayUnsafe[relId] = false;
        }
        relIndex = relIndex + 1;

        relSuc = (relBits & relIsFinalBit) == 0;
      }

      // The logical late start is stored before the ALAP shift and before any branch, so the
      // target branch keeps it too.
      activityLogicalLateStarts.rawArrayUnsafe[activity.id] = actLLstart;

      // An unstarted activity with an As Late As Possible constraint is pushed later by its smallest
      // free float, capped by its working minutes to project finish. The push happens only when
      // that amount is positive.
      if ((ActivityConstraintType)(activity.exists_activityConstraint & 7) == ActivityConstraintType.ALAP &&
        activity.actualStartR >= int.MaxValue) {
        var floatToProjectFinish = calendarOfActivity.GetWorkingMinutesBetween(
          activityEarlyFinishes.rawArrayUnsafe[activity.id], forwardOutput.projectFinish);

        // For example, free floats of 90 (start) and 150 (finish) with 60 working minutes to
        // project finish give a shift of 60.
        var minFloat = minStartFloat < minFinishFloat ? minStartFloat : minFinishFloat;
        var diff = minFloat < floatToProjectFinish ? minFloat : floatToProjectFinish;

        if (diff > 0)
          shiftActivityAndTrackPseudoShifting(isForwardImpulse, pseudoShiftingActsOutput, forwardOutput, activity,
            activityEarlyStarts, activityEarlyFinishes,
            calendarOfActivity, diff, null);
      }

      // Early dates are read only here, after shiftActivityAndTrackPseudoShifting may have moved them.
      var startEarly = activityEarlyStarts.rawArrayUnsafe[
        activity.id];
      var finishEarly = activityEarlyFinishes.rawArrayUnsafe[
        activity.id];

      // With a target set, the project finish plays no part in the late dates or floats of any
      // activity.
      if (targetActivityId.IsSome) {
        // The target itself is forced critical: zero floats, all four weak-criticality flags set,
        // and not driven by project finish.
        if (targetActivityId.Item == activity.id) {
          isActivityTotalFloatDrivenByProjectFinish.rawArrayUnsafe[activity.id] = false;
          activityStartTotalFloats.rawArrayUnsafe[activity.id] = 0;
          activityFinishTotalFloats.rawArrayUnsafe[activity.id] = 0;
          activityWeakCriticality.rawArrayUnsafe[activity.id] = new WeakCriticality(true, true, true, true);

          // A started target keeps the earlier of its early start and the successor-derived
          // logical late; an unstarted one keeps its early start.
          activityBackwardRemStarts.rawArrayUnsafe[activity.id] =
            activity.actualStartR < int.MaxValue ?
              (startEarly < actLogicalLate ? startEarly : actLogicalLate) :
              startEarly;
          actStartWeakCriticalityCutoff.rawArrayUnsafe[activity.id] =
            calendarOfActivity.ToRealTimeFinishUnsafe(calendarOfActivity.ToWorkingTimeUnsafe(startEarly));

          // A finished target has no late dates. Otherwise getForwardPassDates derives them from its early start.
          var targetLateDates =
            activity.actualFinishR < int.MaxValue ?
              (InstantWithStability.MaxValue, InstantWithStability.MaxValue) :
              getForwardPassDates(forwardOutput, activity, calendarOfActivity, startEarly, null);

          activityRemLateStarts.rawArrayUnsafe[activity.id] = targetLateDates.Item1;
          activityRemLateFinishes.rawArrayUnsafe[activity.id] = targetLateDates.Item2;
          // Returning here skips the non-target results below.
          return;
        }

        // A non-target activity's weak criticality comes only from its successors' cutoffs.
        isActivityTotalFloatDrivenByProjectFinish.rawArrayUnsafe[activity.id] = false;
        activityWeakCriticality.rawArrayUnsafe[
          activity.id] = new WeakCriticality(startWeaklyCritical, finishWeaklyCritical, startWeaklyCriticalActive, finishWeaklyCriticalActive);

        // The early start becomes a finish cutoff when the start is weakly critical, or when the
        // finish is weakly critical and the activity is unfinished or has zero length. Otherwise
        // the cutoff is int.MaxValue.
        var keepsEarlyFinish = startWeaklyCritical ||
          (finishWeaklyCritical && (activity.actualFinishR >= int.MaxValue || startEarly == finishEarly));

        var latestFinish = keepsEarlyFinish ?
          calendarOfActivity.ToRealTimeFinishUnsafe(calendarOfActivity.ToWorkingTimeUnsafe(startEarly)) :
          int.MaxValue;

        // Only a started activity takes successor-derived minima. For example, an early start of
        // 100 with actLogicalLate 80 gives a backward remaining start of 80. Unstarted activities
        // keep their early start and own cutoff.
        var (backwardRemStart, weakCriticalityCutoff) =
          activity.actualStartR < int.MaxValue ?
            (startEarly < actLogicalLate ? startEarly : actLogicalLate,
              latestFinish < actRemLate ? latestFinish : actRemLate) :
            (startEarly, latestFinish);

        activityBackwardRemStarts.rawArrayUnsafe[activity.id] = backwardRemStart;
        actStartWeakCriticalityCutoff.rawArrayUnsafe[activity.id] = weakCriticalityCutoff;

        // A started activity gets no late start from its successors.
        var lateStartCandidate = activity.actualStartR < int.MaxValue ? InstantWithStability.MaxValue : actLLstart;
        var activityType = (ActivityType)(activity.predsOffset_activityType & 7);

        ValueTuple<InstantWithStability,
          InstantWithStability> calcBoard;
        // A milestone merges both candidates into one date, placed in the slot for its own side.
        // The other slot is MaxValue.
        if (activityType == ActivityType.StartMilestone)
          calcBoard = (minInstant(lateStartCandidate, actLRstart), InstantWithStability.MaxValue);
        else if (activityType == ActivityType.FinishMilestone)
          calcBoard = (InstantWithStability.MaxValue, minInstant(lateStartCandidate, actLRstart));
        else
          calcBoard = (lateStartCandidate, actLRstart);

        var (x, y) = computeActivityLateDates(activity, calendarOfActivity, calcBoard);

        activityRemLateStarts.rawArrayUnsafe[activity.id] = x;
        activityRemLateFinishes.rawArrayUnsafe[activity.id] = y;

        // Floats are working minutes from the early date to the late date on the activity's
        // calendar, or infinite when there is no late date.
        activityStartTotalFloats.rawArrayUnsafe[
          activity.id] = x.IsMaxValue ? int.MaxValue : calendarOfActivity.GetWorkingMinutesBetween(startEarly, x.Instant);
        activityFinishTotalFloats.rawArrayUnsafe[
          activity.id] = y.IsMaxValue ? int.MaxValue : calendarOfActivity.GetWorkingMinutesBetween(finishEarly, y.Instant);
        return;
      }

      {
        // Without a target, the gap from early finish to project finish bounds the finish float
        // and decides whether float is driven by project finish.
        var minFromProjectToEarly =
          calendarOfActivity.GetWorkingMinutesBetween(
          finishEarly, forwardOutput.projectFinish);

        // Finishing exactly at project finish also marks the finish as weakly critical, and as
        // active.
        var remainingCriticalityFinish = finishWeaklyCritical ?
          true : finishEarly == forwardOutput.projectFinish;

        var remainingCriticalityFinish2 =
          finishWeaklyCriticalActive ? true : finishEarly ==
          forwardOutput.projectFinish;

        activityWeakCriticality.rawArrayUnsafe[
          activity.id] = new WeakCriticality(startWeaklyCritical, remainingCriticalityFinish, startWeaklyCriticalActive, remainingCriticalityFinish2);

        var keepsEarlyFinish = startWeaklyCritical ||
          (remainingCriticalityFinish && (activity.actualFinishR >= int.MaxValue || startEarly == finishEarly));

        var latestFinish2 = keepsEarlyFinish ?
          calendarOfActivity.ToRealTimeFinishUnsafe(calendarOfActivity.ToWorkingTimeUnsafe(startEarly)) :
          int.MaxValue;

        var (backwardRemStart, weakCriticalityCutoff) =
          activity.actualStartR < int.MaxValue ?
            (startEarly < actLogicalLate ? startEarly : actLogicalLate,
              latestFinish2 < actRemLate ? latestFinish2 : actRemLate) :
            (startEarly, latestFinish2);

        activityBackwardRemStarts.rawArrayUnsafe[activity.id] = backwardRemStart;
        actStartWeakCriticalityCutoff.rawArrayUnsafe[activity.id] = weakCriticalityCutoff;

        var lateStartCandidate = activity.actualStartR < int.MaxValue ? InstantWithStability.MaxValue : actLLstart;
        // The project finish is added as a stable late-date candidate, so the late finish (or a
        // milestone's date) never goes past it.
        var projectFinishInstant = InstantWithStability.CreateNoMaxValue(forwardOutput.projectFinish, true);
        var activityType = (ActivityType)(activity.predsOffset_activityType & 7);

        ValueTuple<InstantWithStability,
          InstantWithStability> toDisplay;
        if (activityType == ActivityType.StartMilestone)
          toDisplay = (minInstant(minInstant(lateStartCandidate, projectFinishInstant), actLRstart), InstantWithStability.MaxValue);
        else if (activityType == ActivityType.FinishMilestone)
          toDisplay = (InstantWithStability.MaxValue, minInstant(minInstant(lateStartCandidate, projectFinishInstant), actLRstart));
        else
          toDisplay = (lateStartCandidate, minInstant(projectFinishInstant, actLRstart));

        var (x, y) = computeActivityLateDates(activity, calendarOfActivity, toDisplay);

        activityRemLateStarts.rawArrayUnsafe[activity.id] = x;
        activityRemLateFinishes.rawArrayUnsafe[activity.id] = y;

        var startFloat = x.IsMaxValue ? int.MaxValue : calendarOfActivity.GetWorkingMinutesBetween(startEarly, x.Instant);
        var finishFloat = y.IsMaxValue ? int.MaxValue : calendarOfActivity.GetWorkingMinutesBetween(finishEarly, y.Instant);
        // For example, 120 minutes to project finish against a successor-derived finish float of
        // 300 gives a finish total float of 120.
        var finishTotalFloat = minFromProjectToEarly < finishFloat ? minFromProjectToEarly : finishFloat;

        activityStartTotalFloats.rawArrayUnsafe[
          activity.id] = startFloat;
        activityFinishTotalFloats.rawArrayUnsafe[
          activity.id] = finishTotalFloat;

        var minFloat = startFloat < finishTotalFloat ? startFloat : finishTotalFloat;

        // Since finishTotalFloat never exceeds minFromProjectToEarly, this is true exactly when
        // the smaller float equals it. Start float 200 with values 120 and 300 gives true; start
        // float 50 gives false.
        isActivityTotalFloatDrivenByProjectFinish.rawArrayUnsafe[activity.id] = minFromProjectToEarly <= minFloat;
      }
    }
  }
}
