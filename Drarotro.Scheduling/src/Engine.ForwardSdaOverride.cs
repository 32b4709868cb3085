/*
 * Computes each active activity's remaining early start and finish in the order given by
 * topoSortedActivityIds, starting from the dates returned by
 * computeLogicalDatesSDAProgressOverride. Those dates are then adjusted for actual dates, the
 * activity's constraint and its calendar, and the results go into the output arrays along with a
 * status. Under a Forward impulse it also measures working-minute slack to shifting predecessors,
 * may snap dates, and fills impulseData's per-activity flags and the minimum distances to the next
 * slack change or calendar jump. Project finish is set last, before optional ALAP finalization.
 */
namespace Drarotro.Scheduling;

public static partial class Engine {
  internal static void forwardPassSDAProgressOverride<a>(bool finalizeALAPs, ScheduleInputs<a> schedule,
          ForwardPassOutput output, UtilFs.Collections.TypedIndexArray<InstantWithStability> prevActLateFinishes,
          Engine.Impulse impulse, Engine.ImpulseData impulseData) {
    var dataDate = schedule.dataDate;
    output.inputDataDate = dataDate;
    var remEarlyStarts = output.actRemEarlyStarts;
    var remEarlyFinishes = output.actRemEarlyFinishes;
    var statuses = output.actStatuses;
    var relDrivingDates = output.relDrivingDates;
    var remLags = schedule.remLags;
    // This list is emptied at the start of every pass.
    output.trueRemFinishesForActivitiesAffectedByP6Bug.Clear();
    System.ValueTuple<bool, bool> impulseFlags;
    switch (impulse) {
      case Engine.Impulse.None:
        impulseFlags = new System.ValueTuple<bool, bool>(false, false);
        break;
      case Engine.Impulse.Backward:
        impulseFlags = new System.ValueTuple<bool, bool>(true, false);
        break;
      case Engine.Impulse.Forward:
        impulseData.PseudoShiftingAlapActs.Clear();
        impulseFlags = new System.ValueTuple<bool, bool>(false, true);
        break;
      default:
        throw new System.Exception("impossible");
    }
    var shouldComputeIsShifting = impulseFlags.Item2;
    var shouldTrackShiftingStatusChanges = impulseFlags.Item1;
    var shiftCounts = impulseData.MinRemainingBeforeStall;
    var stableOnFinishFlags = impulseData.EligibleForFinishImpulse;
    var zeroSlackFlags = impulseData.IsBeingPushed;
    var shiftingStatuses = impulseData.ShiftingStatuses;
    var alapActivityIds = impulseData.PseudoShiftingAlapActs;
    var switchbacks = impulseData.StableOnFinishSwitchbacks;
    // Each minimum starts at int.MaxValue, so it stays at int.MaxValue when nothing contributes.
    // These values are copied into impulseData only under Forward.
    var minUntilNextPotentialIsShiftingChange = int.MaxValue;
    var minUntilNextStartJump = int.MaxValue;
    var minUntilNextFinishJump = int.MaxValue;
    var latestRemainingFinish = int.MinValue;
    var latestActualFinish = int.MinValue;
    int lastIndex = schedule.topoSortedActivityIds.Length - 1;
    for (int index = schedule.activeActivityOffset; index <= lastIndex; index++) {
      var activityInputs = schedule.activities.rawArrayUnsafe[schedule.topoSortedActivityIds[index]];
      // The sign bit of exists_activityConstraint gates processing, so activities without it keep
      // their old output values. The same int holds the constraint type in its low three bits and
      // the constraint date above them.
      if ((activityInputs.exists_activityConstraint & int.MinValue) == 0) {
        continue;
      }
      var (logicalStart, logicalFinish) = Engine.computeLogicalDatesSDAProgressOverride<a>(impulse, shiftingStatuses, schedule, activityInputs, output);
      var activityType = (Drarotro.ActivityType)(activityInputs.predsOffset_activityType & 7);
      var activityConstraintType = (ActivityConstraintType)(activityInputs.exists_activityConstraint & 7);
      var calendar = schedule.calendars.rawArrayUnsafe[activityInputs.calendarId];
      var remDuration = activityInputs.rd;
      // This is true only under a Backward impulse and only when either bit of mask 6 is set in
      // the activity's stored ShiftingFlags.
      var isShifting = shouldTrackShiftingStatusChanges && (shiftingStatuses.rawArrayUnsafe[activityInputs.id].ShiftingFlags & 6) != 0;
      var flags = activityInputs.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt;
      // An actual date equal to int.MaxValue means no actual date is recorded.
      var isStarted = activityInputs.actualStartR < int.MaxValue;
      var isFinished = activityInputs.actualFinishR < int.MaxValue;
      // Started or finished activities begin at int.MinValue, so a later Math.Max picks the actual
      // date. A finished non-milestone therefore has a negative finish and falls to the
      // SchedulePeriodWindow branch.
      var start = isStarted ? int.MinValue : logicalStart;
      var finish = isFinished ? int.MinValue : logicalFinish;

      // A finish milestone collapses to one date. If it is finished, that date is its actual
      // finish, or periodStartDataDate when bit 16 is set. Otherwise it is the later of the
      // logical finish and the data date, moved by ShiftToNextStartOrFinish.
      if (activityType == Drarotro.ActivityType.FinishMilestone) {
        int milestoneDate;
        if (isFinished) {
          var actualFinish = (flags & 16) != 0 ? schedule.periodStartDataDate : activityInputs.actualFinishR;
          milestoneDate = System.Math.Max(finish, actualFinish);
        } else {
          milestoneDate = calendar.ShiftToNextStartOrFinish(System.Math.Max(finish, dataDate));
        }
        (start, finish) = (milestoneDate, milestoneDate);
      } else if (finish >= 0) {
        if (isFinished) {
          var actualStart = (flags & 8) != 0 ? schedule.periodStartDataDate : activityInputs.actualStartR;
          var actualFinish = (flags & 16) != 0 ? schedule.periodStartDataDate : activityInputs.actualFinishR;
          (start, finish) = (System.Math.Max(start, actualStart), System.Math.Max(System.Math.Max(start, finish), actualFinish));
        } else {
          (start, finish) = Engine.ComputeBackwardInputWindow(dataDate, activityInputs, calendar, remDuration, isShifting, start, finish, null);
        }
      } else {
        (start, finish) = new Engine.SchedulePeriodWindow<a>(schedule, dataDate, start, activityInputs, calendar, remDuration, isShifting).Invoke(null);
      }

      // A constraint applies only when bit 4 is set. Once the activity has started, only the two
      // mandatory types still apply.
      if ((flags & 4) != 0) {
        var isMandatory = activityConstraintType == ActivityConstraintType.MandatoryStart
            || activityConstraintType == ActivityConstraintType.MandatoryFinish;
        if (!isStarted || isMandatory) {
          // Removing the sign bit and shifting right by three gives the date. Example: a raw value
          // with the sign bit set, date 1000 and type 2 gives 8002 after the mask, and 8002 >> 3 =
          // 1000.
          var constraintDate = (activityInputs.exists_activityConstraint & int.MaxValue) >> 3;
          switch (activityConstraintType) {
            case ActivityConstraintType.MandatoryStart: {
              // Mandatory start replaces the window outright, with the start no earlier than the
              // data date. The start is mapped to working time and back: shifting activities use
              // ToRealTimeFinish, bit 32 uses ShiftToNextStartOrFinish on the real date, and other
              // activities use ToRealTimeStart. The finish is kept at or after the start.
              var constrainedStart = System.Math.Max(constraintDate, dataDate);
              var workingStart = calendar.ToWorkingTime(constrainedStart);
              int realStart;
              if (isShifting) {
                realStart = calendar.ToRealTimeFinish(workingStart);
              } else if ((flags & 32) != 0) {
                realStart = calendar.ShiftToNextStartOrFinish(constrainedStart);
              } else {
                realStart = calendar.ToRealTimeStart(workingStart);
              }
              var realFinish = calendar.ToRealTimeFinish(workingStart + remDuration);
              (start, finish) = (realStart, System.Math.Max(realStart, realFinish));
              break;
            }
            case ActivityConstraintType.MandatoryFinish:
              if (activityType == Drarotro.ActivityType.FinishMilestone) {
                var milestoneDate = calendar.ShiftToNextStartOrFinish(System.Math.Max(constraintDate, dataDate));
                (start, finish) = (milestoneDate, milestoneDate);
              } else {
                (start, finish) = new Engine.DataDateWindow(dataDate, activityInputs, calendar, remDuration, isShifting, constraintDate).Invoke(null);
              }
              break;
            case ActivityConstraintType.StartOnOrAfter:
              // Start-on-or-after only pushes later. The start is recomputed, exactly as for a
              // mandatory start, only when the constraint date is after the current start.
              if (constraintDate > start) {
                var constrainedStart = System.Math.Max(constraintDate, dataDate);
                var workingStart = calendar.ToWorkingTime(constrainedStart);
                int realStart;
                if (isShifting) {
                  realStart = calendar.ToRealTimeFinish(workingStart);
                } else if ((flags & 32) != 0) {
                  realStart = calendar.ShiftToNextStartOrFinish(constrainedStart);
                } else {
                  realStart = calendar.ToRealTimeStart(workingStart);
                }
                var realFinish = calendar.ToRealTimeFinish(workingStart + remDuration);
                (start, finish) = (realStart, System.Math.Max(realStart, realFinish));
              }
              break;
            // Finish-on-or-after works backwards from the constraint's working-time finish by the
            // remaining duration. Example: a working finish of 480 with rd 600 gives a working
            // start of -120, which clamps the real start to 0. The window is replaced only when
            // the new finish is later than the current one. Constraint types with no case here
            // leave the dates unchanged.
            case ActivityConstraintType.FinishOnOrAfter: {
              var workingFinish = calendar.ToWorkingTime(constraintDate);
              int realStart;
              if (activityType == Drarotro.ActivityType.FinishMilestone) {
                realStart = calendar.ShiftToNextStartOrFinish(constraintDate);
              } else {
                var workingStart = workingFinish - remDuration;
                if (workingStart < 0) {
                  realStart = 0;
                } else if (isShifting || (flags & 32) != 0) {
                  realStart = calendar.ToRealTimeFinish(workingStart);
                } else {
                  realStart = calendar.ToRealTimeStart(workingStart);
                }
              }
              var realFinish = System.Math.Max(realStart, calendar.ToRealTimeFinish(workingFinish));
              if (realFinish > finish) {
                (start, finish) = (realStart, realFinish);
              }
              break;
            }
          }
        }
      }

      // The rest of the slack and shifting analysis runs only under a Forward impulse.
      if (shouldComputeIsShifting) {
        bool canShiftToDataDate;
        if (isFinished) {
          canShiftToDataDate = false;
        } else if (isStarted) {
          // A started activity can count as sitting at the data date only when its
          // MinRemainingBeforeStall entry is zero.
          canShiftToDataDate = shiftCounts[activityInputs.id] == 0;
        } else {
          canShiftToDataDate = true;
        }
        // Finished activities and those with a mandatory constraint ignore their predecessors'
        // slack, so both of their slack minimums stay at int.MaxValue.
        bool followsPredecessors;
        if (isFinished) {
          followsPredecessors = false;
        } else if ((flags & 4) == 0) {
          followsPredecessors = true;
        } else {
          followsPredecessors = activityConstraintType != ActivityConstraintType.MandatoryStart
              && activityConstraintType != ActivityConstraintType.MandatoryFinish;
        }
        var startsAtDataDate = start == dataDate && canShiftToDataDate;
        var isAtDataDate = startsAtDataDate;
        var minStartSlack = int.MaxValue;
        var minFinishSlack = int.MaxValue;
        // The predecessor list is fetched once and walked again in the recheck loop after
        // snapping.
        var predecessors = Drarotro.Helpers.getActivityPredecessorRelationships<a>(schedule, activityInputs);
        if (followsPredecessors) {
          foreach (var relationship in predecessors) {
            var bits = relationship.exists_ignored_hasLag_unused_isFinal_relType_id;
            // Mask -1073741824 covers the top two bits. The relationship is used only when the
            // sign bit is set and the next bit is clear.
            if ((bits & -1073741824) != int.MinValue) {
              continue;
            }
            // Only predecessors with a shifting bit (mask 6) can drive this activity. Their flags
            // are already final for this pass, because they come earlier in the iteration order.
            if ((shiftingStatuses.rawArrayUnsafe[relationship.relatedId].ShiftingFlags & 6) == 0) {
              continue;
            }
            // The low 25 bits index relDrivingDates and remLags. Bits 25 and 26 give a
            // relationship type from 0 to 3.
            var relIndex = bits & 33554431;
            var drivingDate = relDrivingDates.rawArrayUnsafe[relIndex];
            var predecessor = schedule.activities.rawArrayUnsafe[relationship.relatedId];
            var predecessorCalendar = schedule.calendars.rawArrayUnsafe[predecessor.calendarId];
            var predecessorStarted = predecessor.actualStartR < int.MaxValue;
            var relType = bits >> 25 & 3;
            bool isDriving;
            int slack;
            // Types 0 and 1 measure slack from the driving date to this activity's start, and
            // types 2 and 3 measure it to the finish, in working minutes on the predecessor's
            // calendar. Type 0 is dropped once this activity has started, type 1 once either side
            // has started, type 3 once the predecessor has started, and type 2 never.
            switch (relType) {
              case 0:
                if (isStarted) {
                  (isDriving, slack) = (false, int.MaxValue);
                } else {
                  (isDriving, slack) = (true, predecessorCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(drivingDate, start));
                }
                break;
              case 1:
                if (predecessorStarted || isStarted) {
                  (isDriving, slack) = (false, int.MaxValue);
                } else {
                  (isDriving, slack) = (true, predecessorCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(drivingDate, start));
                }
                break;
              case 2:
                (isDriving, slack) = (true, predecessorCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(drivingDate, finish));
                break;
              default:
                if (predecessorStarted) {
                  (isDriving, slack) = (false, int.MaxValue);
                } else {
                  (isDriving, slack) = (true, predecessorCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(drivingDate, finish));
                }
                break;
            }
            // When bit 29 is set and the link drives, the lag sign picks which jump minimum to
            // lower. A positive remaining lag lowers the finish-jump minimum, a negative one
            // lowers the start-jump minimum, and zero lowers neither.
            if ((bits & 536870912) != 0 && isDriving) {
              var remLag = remLags.rawArrayUnsafe[relIndex];
              if (remLag > 0) {
                minUntilNextFinishJump = System.Math.Min(minUntilNextFinishJump, predecessorCalendar.GetRealTimeDistanceToNextNonworkingPeriod(drivingDate));
              } else if (remLag < 0) {
                minUntilNextStartJump = System.Math.Min(minUntilNextStartJump, predecessorCalendar.GetRealTimeDistanceToNextNonworkingPeriodForPotentialNegative(drivingDate));
              }
            }
            switch (relType) {
              case 0:
              case 1:
                minStartSlack = System.Math.Min(minStartSlack, slack);
                break;
              default:
                minFinishSlack = System.Math.Min(minFinishSlack, slack);
                break;
            }
          }
        }
        // Driven status is captured here, before snapping can change the dates.
        var wasDriven = minStartSlack == 0 || minFinishSlack == 0;
        int shiftedStart;
        int shiftedFinish;
        // A zero slack or a start at the data date snaps the finish by a round trip through
        // working time, ending with ToRealTimeStart.
        if (minStartSlack == 0 || minFinishSlack == 0 || isAtDataDate) {
          var snappedFinish = calendar.ToRealTimeStart(calendar.ToWorkingTimeUnsafe(finish));
          if (activityType == Drarotro.ActivityType.FinishMilestone) {
            (shiftedStart, shiftedFinish) = (snappedFinish, snappedFinish);
          } else if ((flags & 32) != 0) {
            // 223 is 255 minus 32, so this clears bit 32 in activityInputs' flags byte and logs a
            // switchback stamped with the data date. The start is then snapped the same way as the
            // finish.
            activityInputs.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt = (byte)(flags & 223u);
            switchbacks.Add(new StableOnFinishMinuteSwitchback(dataDate, activityInputs.id));
            (shiftedStart, shiftedFinish) = (calendar.ToRealTimeStart(calendar.ToWorkingTimeUnsafe(start)), snappedFinish);
          } else {
            (shiftedStart, shiftedFinish) = (start, snappedFinish);
          }
        } else {
          (shiftedStart, shiftedFinish) = (start, finish);
        }
        // If snapping moved a date, that side's slack is reset and measured again against the new
        // date, using the same per-type skip rules.
        var startChanged = start != shiftedStart;
        var finishChanged = finish != shiftedFinish;
        if (finishChanged || startChanged) {
          isAtDataDate = shiftedStart == dataDate && canShiftToDataDate;
          if (startChanged) {
            minStartSlack = int.MaxValue;
          }
          if (finishChanged) {
            minFinishSlack = int.MaxValue;
          }
          if (followsPredecessors) {
            var isMilestone = activityType == Drarotro.ActivityType.FinishMilestone
                || activityType == Drarotro.ActivityType.StartMilestone;
            // Milestones recheck both sides, because a move on either one moves the single point.
            var recheckStart = isMilestone || startChanged;
            var recheckFinish = isMilestone || finishChanged;
            foreach (var relationship in predecessors) {
              var bits = relationship.exists_ignored_hasLag_unused_isFinal_relType_id;
              if ((bits & -1073741824) != int.MinValue) {
                continue;
              }
              if ((shiftingStatuses.rawArrayUnsafe[relationship.relatedId].ShiftingFlags & 6) == 0) {
                continue;
              }
              var relIndex = bits & 33554431;
              var predecessor = schedule.activities.rawArrayUnsafe[relationship.relatedId];
              var predecessorCalendar = schedule.calendars.rawArrayUnsafe[predecessor.calendarId];
              var predecessorStarted = predecessor.actualStartR < int.MaxValue;
              switch (bits >> 25 & 3) {
                case 0:
                  if (recheckStart && !isStarted) {
                    minStartSlack = System.Math.Min(minStartSlack, predecessorCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relDrivingDates.rawArrayUnsafe[relIndex], shiftedStart));
                  }
                  break;
                case 1:
                  if (recheckStart && !isStarted && !predecessorStarted) {
                    minStartSlack = System.Math.Min(minStartSlack, predecessorCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relDrivingDates.rawArrayUnsafe[relIndex], shiftedStart));
                  }
                  break;
                case 2:
                  if (recheckFinish) {
                    minFinishSlack = System.Math.Min(minFinishSlack, predecessorCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relDrivingDates.rawArrayUnsafe[relIndex], shiftedFinish));
                  }
                  break;
                default:
                  if (recheckFinish && !predecessorStarted) {
                    minFinishSlack = System.Math.Min(minFinishSlack, predecessorCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relDrivingDates.rawArrayUnsafe[relIndex], shiftedFinish));
                  }
                  break;
              }
            }
            // A milestone is a single point, so both sides share the smaller of the two slacks.
            if (isMilestone) {
              var minSlackBoth = System.Math.Min(minStartSlack, minFinishSlack);
              minStartSlack = minSlackBoth;
              minFinishSlack = minSlackBoth;
            }
          }
        }
        var isDrivenNow = minStartSlack == 0 || minFinishSlack == 0;
        bool isActivityStableOnFinish;
        // There are three cases. An activity whose start and finish both sat on the data date
        // before snapping, and which was not driven, counts as stable on finish. One still at the
        // data date and undriven both before and after the recheck counts only if its finish is at
        // or before its previous late finish, using F# generic comparison. Everything else is not
        // stable.
        if (finish == dataDate && startsAtDataDate && !wasDriven) {
          isActivityStableOnFinish = true;
        } else if (isAtDataDate && !isDrivenNow && !wasDriven) {
          var instantWithStability = InstantWithStability.CreateNoMaxValueStable(finish);
          isActivityStableOnFinish = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericLessOrEqualIntrinsic<InstantWithStability>(instantWithStability, prevActLateFinishes.rawArrayUnsafe[activityInputs.id]);
        } else {
          isActivityStableOnFinish = false;
        }
        var minSlack = System.Math.Min(minStartSlack, minFinishSlack);
        var isShiftingNow = minSlack == 0 || isAtDataDate;
        bool startIsShifting;
        bool finishIsShifting;
        // Finished non-milestones get a flag for each side. The finish also counts as shifting
        // when the start shifts and the activity has zero length. All other activities use one
        // shared flag.
        if (isFinished
            && activityType != Drarotro.ActivityType.FinishMilestone
            && activityType != Drarotro.ActivityType.StartMilestone) {
          startIsShifting = minStartSlack == 0;
          finishIsShifting = minFinishSlack == 0 || (startIsShifting && shiftedStart == shiftedFinish);
        } else {
          startIsShifting = isShiftingNow;
          finishIsShifting = isShiftingNow;
        }
        stableOnFinishFlags.rawArrayUnsafe[activityInputs.id] = isActivityStableOnFinish;
        shiftingStatuses.rawArrayUnsafe[activityInputs.id] = new Engine.ActShiftingStatus(startIsShifting, finishIsShifting, false);
        zeroSlackFlags.rawArrayUnsafe[activityInputs.id] = minSlack == 0;
        // Zero slack is mapped to int.MaxValue so that only nonzero slack sets the wait. Example:
        // slacks of 0, 30 and 120 across activities leave 30.
        minUntilNextPotentialIsShiftingChange = System.Math.Min(minUntilNextPotentialIsShiftingChange, minSlack == 0 ? int.MaxValue : minSlack);
        // Shifting activities bound the next calendar jump. Start milestones bound only the start
        // side, finish milestones only the finish side, and other activities bound both.
        if (isShiftingNow) {
          switch (activityType) {
            case Drarotro.ActivityType.StartMilestone:
              minUntilNextStartJump = System.Math.Min(minUntilNextStartJump, calendar.GetRealTimeDistanceToNextNonworkingPeriod(shiftedStart));
              break;
            case Drarotro.ActivityType.FinishMilestone:
              minUntilNextFinishJump = System.Math.Min(minUntilNextFinishJump, calendar.GetRealTimeDistanceToNextNonworkingPeriod(shiftedFinish));
              break;
            default:
              minUntilNextStartJump = System.Math.Min(minUntilNextStartJump, calendar.GetRealTimeDistanceToNextNonworkingPeriod(shiftedStart));
              minUntilNextFinishJump = System.Math.Min(minUntilNextFinishJump, calendar.GetRealTimeDistanceToNextNonworkingPeriod(shiftedFinish));
              break;
          }
        }
        (start, finish) = (shiftedStart, shiftedFinish);
      }

      // These writes happen for every processed activity, whether or not the Forward analysis ran.
      remEarlyStarts.rawArrayUnsafe[activityInputs.id] = start;
      remEarlyFinishes.rawArrayUnsafe[activityInputs.id] = finish;
      if (isFinished) {
        statuses.rawArrayUnsafe[activityInputs.id] = ActivityStatus.Complete;
        // The raw actual finish is used here, without the periodStartDataDate substitution applied
        // above.
        latestActualFinish = System.Math.Max(latestActualFinish, activityInputs.actualFinishR);
      } else {
        statuses.rawArrayUnsafe[activityInputs.id] = isStarted ? ActivityStatus.InProgress : ActivityStatus.NotStarted;
        latestRemainingFinish = System.Math.Max(latestRemainingFinish, finish);
      }
    }

    // An unfinished activity's finish wins over any actual finish. Example: with remaining
    // finishes of 500 and 700 and an actual finish of 900, the project finish is 700. With no
    // activities processed, the data date is used.
    if (latestRemainingFinish != int.MinValue) {
      output.projectFinish = latestRemainingFinish;
    } else if (latestActualFinish != int.MinValue) {
      output.projectFinish = latestActualFinish;
    } else {
      output.projectFinish = dataDate;
    }
    // Without ALAP finalization, the post-ALAP finish simply mirrors the project finish.
    if (finalizeALAPs) {
      Engine.doALAPFinalizationAlternate<a>(schedule, shouldComputeIsShifting, alapActivityIds, output);
    } else {
      output.postALAPProjectFinish = output.projectFinish;
    }
    // Under other impulses, impulseData keeps the minimums it held before this call.
    if (shouldComputeIsShifting) {
      impulseData.minUntilNextPotentialIsShiftingChange = minUntilNextPotentialIsShiftingChange;
      impulseData.minUntilNextStartJump = minUntilNextStartJump;
      impulseData.minUntilNextFinishJump = minUntilNextFinishJump;
    }
  }
}
