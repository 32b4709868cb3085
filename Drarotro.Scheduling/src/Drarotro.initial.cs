/*
 * Computes the backward-pass results for one activity under retained logic. It walks the
 * activity's successor links, sets each link's total float and driving flag, and keeps the
 * earliest late start and late finish that the successors allow. It reads forward-pass early dates
 * and driving dates, and it also reads the successors' late dates and weak criticality already
 * stored in the backward output, so successors must be processed before their predecessors. The
 * results for each link and for the activity are written into the output arrays. When a target
 * activity is given, the project finish no longer caps late dates, and the target itself is handed
 * to pinLateDatesToEarlyDates instead.
 */
namespace Drarotro.Scheduling {

public static partial class Engine {

/// <summary>
/// A ValueNone targetActivityId selects the project-finish branch at the end. Any other value
/// selects the target branch, which takes the early return paths.
/// </summary>
internal static void backwardPassProcessActivityP6RetainedLogic<T>(Microsoft.FSharp.Core.FSharpValueOption<int> targetActivityId,
                                                                   Drarotro.Scheduling.ScheduleInputs<T> schedule,
                                                                   Drarotro.Scheduling.ForwardPassOutput forwardOutput,
                                                                   Drarotro.Scheduling.BackwardPassOutput backwardOutput,
                                                                   Drarotro.Scheduling.ActivityInputs activity) {
    // Picks the earlier instant using F# generic comparison of InstantWithStability. On a tie it
    // returns y.
    static Drarotro.Scheduling.InstantWithStability earlier(Drarotro.Scheduling.InstantWithStability x,
                                                             Drarotro.Scheduling.InstantWithStability y) {
      return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericLessThanIntrinsic<Drarotro.Scheduling.InstantWithStability>(x, y) ? x : y;
    }

    UtilFs.Collections.TypedIndexArray<int> remEarlyStarts = forwardOutput.actRemEarlyStarts;
    UtilFs.Collections.TypedIndexArray<int> remEarlyFinishes = forwardOutput.actRemEarlyFinishes;
    UtilFs.Collections.TypedIndexArray<Drarotro.Scheduling.InstantWithStability> remLateStarts = backwardOutput.actRemLateStarts;
    UtilFs.Collections.TypedIndexArray<Drarotro.Scheduling.InstantWithStability> remLateFinishes = backwardOutput.actRemLateFinishes;
    UtilFs.Collections.TypedIndexArray<bool> relDateIsActive = forwardOutput.relDrivingDateIsActive;
    UtilFs.Collections.TypedIndexArray<bool> actTotalFloatDrivenByProjectFinish = backwardOutput.actTotalFloatDrivenByProjectFinish;
    UtilFs.Collections.TypedIndexArray<int> actStartTotalFloats = backwardOutput.actStartTotalFloats;
    UtilFs.Collections.TypedIndexArray<int> actFinishTotalFloats = backwardOutput.actFinishTotalFloats;
    UtilFs.Collections.TypedIndexArray<Drarotro.Scheduling.WeakCriticality> actWeakCriticality = backwardOutput.actWeakCriticality;
    UtilFs.Collections.TypedIndexArray<bool> relIsDriving = backwardOutput.relIsDriving;
    UtilFs.Collections.TypedIndexArray<int> relTotalFloat = backwardOutput.relTotalFloat;
    UtilFs.Collections.TypedIndexArray<int> drivingDates = forwardOutput.relDrivingDates;
    UtilFs.Collections.TypedIndexArray<int> remLags = schedule.remLags;
    // Maps a successor activity id to a finish value that replaces that successor's stored early
    // finish and late finish on finish-side links.
    global::System.Collections.Generic.Dictionary<int, int> trueRemFinishesForActivitiesAffectedByP6Bug = forwardOutput.trueRemFinishesForActivitiesAffectedByP6Bug;
    // The low three bits of predsOffset_activityType give the activity type, which drives the
    // milestone link remapping and the choice of late-date slots below.
    Drarotro.ActivityType activityEffectiveType = (Drarotro.ActivityType)(activity.predsOffset_activityType & 7);
    Calendars.ProcessedCalendar predActivityCalendar;
    UtilFs.Collections.TypedIndexArray<Calendars.ProcessedCalendar> calendars = schedule.calendars;
    int itemIndex = activity.calendarId;
    // The calendar of the activity being processed. It is the predecessor on every link walked
    // here, and it measures all free and total floats.
    predActivityCalendar = calendars.rawArrayUnsafe[itemIndex];
    // MaxValue means that no successor constrains the date. It stays MaxValue when every link is
    // skipped or there are no successors.
    Drarotro.Scheduling.InstantWithStability logicalLateStart = Drarotro.Scheduling.InstantWithStability.MaxValue;
    Drarotro.Scheduling.InstantWithStability logicalLateFinish = Drarotro.Scheduling.InstantWithStability.MaxValue;
    bool startDrivesSucc = false;
    bool finishDrivesSucc = false;
    bool startDrivesActiveDate = false;
    bool finishDrivesActiveDate = false;
    // Minimum free floats start at int.MaxValue, so an activity with no counted link keeps
    // int.MaxValue here.
    int minStartFreeFloat = int.MaxValue;
    int minFinishFreeFloat = int.MaxValue;
    // A negative succsOffset means there are no successors. Otherwise the links are consecutive
    // entries in successorRelationships starting at this offset.
    bool hasNext = activity.succsOffset >= 0;
    int succRelsOffset = activity.succsOffset;

    while (hasNext) {
      RelationshipInputs succRel = schedule.successorRelationships[succRelsOffset];
      // The low 25 bits of the packed word give the relationship id, which indexes all per-link
      // arrays.
      int relId = (succRel.exists_ignored_hasLag_unused_isFinal_relType_id & 33554431) * 1;

      // The link is processed only when the top bit is set and the next bit is clear. Any other
      // combination gives the link infinite float and marks it as not driving.
      if ((succRel.exists_ignored_hasLag_unused_isFinal_relType_id & -1073741824) != int.MinValue) {
        relTotalFloat.rawArrayUnsafe[relId] = int.MaxValue;
        relIsDriving.rawArrayUnsafe[relId] = false;
      } else {
        int succId = succRel.relatedId;
        ActivityInputs succActivity = schedule.activities.rawArrayUnsafe[succId];
        ActivityConstraintType succConstraint = (ActivityConstraintType)(succActivity.exists_activityConstraint & 7);
        // A successor with a mandatory start or finish is fixed, so its late date does
        // not flow back through this link. The link's float stays infinite.
        if ((succConstraint == ActivityConstraintType.MandatoryStart) || (succConstraint == ActivityConstraintType.MandatoryFinish)) {
          relTotalFloat.rawArrayUnsafe[relId] = int.MaxValue;
          relIsDriving.rawArrayUnsafe[relId] = false;
        }
        else {
          Calendars.ProcessedCalendar succActCalendar = schedule.calendars.rawArrayUnsafe[succActivity.calendarId];
          Drarotro.RelationshipType actualRelType;
          // Bits 25 and 26 of the packed word hold the relationship type.
          Drarotro.RelationshipType relType = (Drarotro.RelationshipType)((succRel.exists_ignored_hasLag_unused_isFinal_relType_id >> 25) & 3);

          // A start milestone has only a start, so links leaving its finish are treated as leaving
          // its start: FS becomes SS and FF becomes SF. A finish milestone does the reverse: SS
          // becomes FS and SF becomes FF.
          switch (activityEffectiveType) {
            case Drarotro.ActivityType.StartMilestone:
            if (relType == Drarotro.RelationshipType.FS)
            { actualRelType = Drarotro.RelationshipType.SS; }
            else if (relType == Drarotro.RelationshipType.FF)
            { actualRelType = Drarotro.RelationshipType.SF; }
            else
            { actualRelType = relType; }

            break;
            case Drarotro.ActivityType.FinishMilestone:
            if (relType == Drarotro.RelationshipType.SS)
            { actualRelType = Drarotro.RelationshipType.FS; }
            else if (relType == Drarotro.RelationshipType.SF)
            { actualRelType = Drarotro.RelationshipType.FF; }
            else
            { actualRelType = relType; }

            break;
            default:
            actualRelType = relType;
            break;
          }

          // The successor counts as weakly critical if either of the low two bits of its
          // criticality data is set.
          bool succIsWeaklyCritical = (actWeakCriticality.rawArrayUnsafe[succId].data & 3) != 0;
          int succEarlyDate;
          Drarotro.Scheduling.InstantWithStability succLateDate;
          int succEffectiveRemDate;

          // FS and SS links point at the successor's start dates, and SF and FF links point at its
          // finish dates. succEffectiveRemDate round-trips the early date through working time to
          // a real-time finish. For a successor that is not weakly critical it is int.MaxValue, so
          // drivesSucc below can only be true if the driving date is also int.MaxValue.
          switch (actualRelType) {
            case Drarotro.RelationshipType.FS:
            case Drarotro.RelationshipType.SS:
            succEarlyDate = remEarlyStarts.rawArrayUnsafe[succId];
            succEffectiveRemDate = succIsWeaklyCritical ? succActCalendar.ToRealTimeFinishUnsafe(succActCalendar.ToWorkingTimeUnsafe(succEarlyDate)) : int.MaxValue;
            succLateDate = remLateStarts.rawArrayUnsafe[succId];
            break;
            default:
            int succRemEarlyFinish = remEarlyFinishes.rawArrayUnsafe[succId];
            succEffectiveRemDate = succIsWeaklyCritical ? succActCalendar.ToRealTimeFinishUnsafe(succActCalendar.ToWorkingTimeUnsafe(succRemEarlyFinish)) : int.MaxValue;
            Microsoft.FSharp.Core.FSharpValueOption<int> trueRemEarlyFinish = UtilFs.General.TryGetValueFast<int, int>(trueRemFinishesForActivitiesAffectedByP6Bug,
                                                                                                                                      succId);
            // Tag 0 is ValueNone, meaning there is no replacement entry, so the stored early
            // finish and late finish are used as they are.
            if (trueRemEarlyFinish.Tag == 0) {
              succEarlyDate = succRemEarlyFinish;
              succLateDate = remLateFinishes.rawArrayUnsafe[succId];
            } else {
              int trueRemEarlyFinishV = trueRemEarlyFinish.Item;
              Drarotro.Scheduling.InstantWithStability trueFinishInstant = InstantWithStability.CreateNoMaxValue(trueRemEarlyFinishV, true);
              Drarotro.Scheduling.InstantWithStability succRemLateFinish = remLateFinishes.rawArrayUnsafe[succId];
              succEarlyDate = trueRemEarlyFinishV;
              // Takes the later of the replacement finish, marked stable, and the stored late
              // finish. On a tie it keeps the replacement. For example, a replacement of 900
              // against a stored late finish of 800 yields 900.
              succLateDate = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericLessThanIntrinsic<Drarotro.Scheduling.InstantWithStability>(trueFinishInstant, succRemLateFinish) ? succRemLateFinish : trueFinishInstant;
            }
            break;
          }

          Drarotro.Scheduling.InstantWithStability predLateDateFromSucc;

          // Bit 29 of the packed word marks a link with a lag. Without it, the successor's late
          // date passes through unchanged.
          if ((succRel.exists_ignored_hasLag_unused_isFinal_relType_id & 536870912) != 0) {
            int lag = remLags.rawArrayUnsafe[relId];
            // A zero lag or an unconstrained successor late date needs no calendar shift.
            if (lag == 0 || succLateDate.IsMaxValue) {
              predLateDateFromSucc = succLateDate;
            } else {
              Calendars.ProcessedCalendar lagCalendar;
              // The lag is measured on the calendar chosen by lagCalendarMode. Any value outside
              // the four handled modes throws.
              switch (schedule.lagCalendarMode) {
                case Drarotro.LagCalendarMode.Predecessor:
                lagCalendar = schedule.calendars.rawArrayUnsafe[activity.calendarId];
                break;
                case Drarotro.LagCalendarMode.Successor:
                lagCalendar = schedule.calendars.rawArrayUnsafe[succActivity.calendarId];
                break;
                case Drarotro.LagCalendarMode.TwentyFourHour:
                lagCalendar = schedule.calendar24hr;
                break;
                case Drarotro.LagCalendarMode.ProjectDefault:
                lagCalendar = schedule.calendars.rawArrayUnsafe[schedule.projectCalendarId.Value];
                break;
                default:
                throw new System.Exception("impossible");
              }

              // The successor's late date is moved back by the lag in working time and clamped at
              // zero. For example, working time 1000 with lag 120 gives 880, and with lag -60 it
              // gives 1060.
              int workingLateDate = lagCalendar.ToWorkingTime(succLateDate.Instant);
              int shiftedWorkingLateDate = System.Math.Max(0, workingLateDate - lag);

              // For a negative lag, the result is a stable start instant only when the successor's
              // date is stable and lies exactly on a working start. Otherwise it becomes an
              // unstable real-time finish.
              if (lag < 0) {
                if (succLateDate.IsStable && lagCalendar.ToRealTimeStartUnsafe(workingLateDate) == succLateDate.Instant) {
                  predLateDateFromSucc = InstantWithStability.CreateNoMaxValue(lagCalendar.ToRealTimeStart(shiftedWorkingLateDate), true);
                } else {
                  predLateDateFromSucc = InstantWithStability.CreateNoMaxValue(lagCalendar.ToRealTimeFinish(shiftedWorkingLateDate), false);
                }
              } else if (succLateDate.IsStable) {
                predLateDateFromSucc = InstantWithStability.CreateNoMaxValue(lagCalendar.ToRealTimeStart(shiftedWorkingLateDate), true);
              } else {
                predLateDateFromSucc = InstantWithStability.CreateNoMaxValue(lagCalendar.ToRealTimeFinish(shiftedWorkingLateDate),
                                                                             lagCalendar.ToRealTimeFinishUnsafe(workingLateDate) != succLateDate.Instant);
              }
            }
          } else {
            predLateDateFromSucc = succLateDate;
          }

          int drivingDate = drivingDates.rawArrayUnsafe[relId];
          // The link is driving when the driving date reaches or passes the successor's early
          // date, meaning zero or negative working minutes between them on the successor's
          // calendar.
          relIsDriving.rawArrayUnsafe[relId] = succActCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(drivingDate,
                                                                                                                 succEarlyDate) <= 0;

          // FS and FF links constrain this activity's finish. Free float runs from the driving
          // date to the successor's early date, and link float runs to the successor's unshifted
          // late date. Both are measured on this activity's calendar.
          if (actualRelType == Drarotro.RelationshipType.FS || actualRelType == Drarotro.RelationshipType.FF) {
            logicalLateFinish = earlier(logicalLateFinish, predLateDateFromSucc);
            int freeFloat = predActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(drivingDate,
                                                                                                   succEarlyDate);
            int relFloat;

            if (succLateDate.IsMaxValue)
            { relFloat = int.MaxValue; } else {
              relFloat = predActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(drivingDate,
                                                                                                succLateDate.Instant);
            }

            // The finish counts as driving the successor only when the driving date reaches the
            // successor's effective date, which requires the successor to be weakly critical.
            minFinishFreeFloat = System.Math.Min(minFinishFreeFloat, freeFloat);
            bool drivesSucc = drivingDate >= succEffectiveRemDate;
            finishDrivesSucc = finishDrivesSucc || drivesSucc;
            finishDrivesActiveDate = finishDrivesActiveDate || (drivesSucc && relDateIsActive.rawArrayUnsafe[relId]);
            relTotalFloat.rawArrayUnsafe[relId] = relFloat;
          } else if (actualRelType == Drarotro.RelationshipType.SS && schedule.ignoreRetainedLogicForStartToStart && (activity.actualStartR < int.MaxValue)) {
            relTotalFloat.rawArrayUnsafe[relId] = int.MaxValue;
          } else {
            // The remaining links, SS and SF, constrain this activity's start, with the same float
            // and driving rules as the finish side.
            logicalLateStart = earlier(logicalLateStart, predLateDateFromSucc);
            int freeFloat = predActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(drivingDate,
                                                                                                   succEarlyDate);
            int relFloat;

            if (succLateDate.IsMaxValue)
            { relFloat = int.MaxValue; } else {
              relFloat = predActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(drivingDate,
                                                                                                succLateDate.Instant);
            }

            minStartFreeFloat = System.Math.Min(minStartFreeFloat, freeFloat);
            bool drivesSucc = drivingDate >= succEffectiveRemDate;
            startDrivesSucc = startDrivesSucc || drivesSucc;
            startDrivesActiveDate = startDrivesActiveDate || (drivesSucc && relDateIsActive.rawArrayUnsafe[relId]);
            relTotalFloat.rawArrayUnsafe[relId] = relFloat;
          }
        }
      }

      succRelsOffset = succRelsOffset + 1;
      // Bit 27 of the packed word ends the list, so the link carrying it is the last one
      // processed.
      hasNext = (succRel.exists_ignored_hasLag_unused_isFinal_relType_id & 134217728) == 0;
    }

    // The logical late start is stored before any project-finish cap or milestone merging.
    backwardOutput.actLogicalLateStarts.rawArrayUnsafe[activity.id] = logicalLateStart;

    // For constraint code 5 on an activity with no actual start, the activity is shifted later by
    // the smallest of its start free float, its finish free float, and its working minutes to the
    // project finish. For example, free floats of 240 and 600 with 480 minutes to the finish give
    // a shift of 240. With no counted links, both free floats stay int.MaxValue, so only the
    // project-finish gap limits the shift.
    if ((((activity.exists_activityConstraint & 7) == 5) && !(activity.actualStartR < int.MaxValue))) {
      int taskRelTotalFloats = predActivityCalendar.GetWorkingMinutesBetween(remEarlyFinishes.rawArrayUnsafe[activity.id],
                                                                             forwardOutput.projectFinish);
      int shiftFloat = System.Math.Min(System.Math.Min(minStartFreeFloat,
                                                       minFinishFreeFloat),
                                       taskRelTotalFloats);

      if (shiftFloat > 0) {
        shiftActivity(forwardOutput,
                                           activity,
                                           remEarlyStarts,
                                           remEarlyFinishes,
                                           predActivityCalendar,
                                           shiftFloat,
                                           null);
      }
    }
    // The early dates are read after any shift, so the floats below use the shifted dates.
    int remEarlyStart = remEarlyStarts.rawArrayUnsafe[activity.id];
    int remEarlyFinish = remEarlyFinishes.rawArrayUnsafe[activity.id];

    // Tag not equal to 0 means a target activity is set. The target itself is pinned and returns
    // at once. Every other activity gets late dates from its successors alone, with no
    // project-finish cap, and its project-finish flag is cleared.
    if (targetActivityId.Tag != 0) {
      if (targetActivityId.Item == activity.id) {
        pinLateDatesToEarlyDates(forwardOutput,
                                          activity,
                                          remLateStarts,
                                          remLateFinishes,
                                          actTotalFloatDrivenByProjectFinish,
                                          actStartTotalFloats,
                                          actFinishTotalFloats,
                                          actWeakCriticality,
                                          predActivityCalendar,
                                          remEarlyStart,
                                          null);
        return;
      }
      actTotalFloatDrivenByProjectFinish.rawArrayUnsafe[activity.id] = false;
      actWeakCriticality.rawArrayUnsafe[activity.id] = new WeakCriticality(startDrivesSucc,
                                                                           finishDrivesSucc,
                                                                           startDrivesActiveDate,
                                                                           finishDrivesActiveDate);
      System.ValueTuple<Drarotro.Scheduling.InstantWithStability, Drarotro.Scheduling.InstantWithStability> predLateDates;

      // A milestone has a single date, so the earlier of the two logical dates goes into its start
      // slot or its finish slot, and the other slot is MaxValue.
      if (activityEffectiveType == Drarotro.ActivityType.StartMilestone) {
        predLateDates = new System.ValueTuple<Drarotro.Scheduling.InstantWithStability, Drarotro.Scheduling.InstantWithStability>(earlier(logicalLateStart, logicalLateFinish),
                                                                                                                                    Drarotro.Scheduling.InstantWithStability.MaxValue);
      } else if (activityEffectiveType == Drarotro.ActivityType.FinishMilestone) {
        predLateDates = new System.ValueTuple<Drarotro.Scheduling.InstantWithStability, Drarotro.Scheduling.InstantWithStability>(Drarotro.Scheduling.InstantWithStability.MaxValue,
                                                                                                                                    earlier(logicalLateStart, logicalLateFinish));
      } else {
        predLateDates = new System.ValueTuple<Drarotro.Scheduling.InstantWithStability, Drarotro.Scheduling.InstantWithStability>(logicalLateStart,
                                                                                                                                    logicalLateFinish);
      }
      System.ValueTuple<Drarotro.Scheduling.InstantWithStability, Drarotro.Scheduling.InstantWithStability> actLateDates = computeActivityLateDates(activity,
                                                                                                                                                      predActivityCalendar,
                                                                                                                                                      predLateDates);
      Drarotro.Scheduling.InstantWithStability actLateStart = actLateDates.Item1;
      Drarotro.Scheduling.InstantWithStability actLateFinish = actLateDates.Item2;
      remLateStarts.rawArrayUnsafe[activity.id] = actLateStart;
      remLateFinishes.rawArrayUnsafe[activity.id] = actLateFinish;
      // Total floats are working minutes from each early date to the matching late date on this
      // activity's calendar. An unconstrained late date gives int.MaxValue.
      actStartTotalFloats.rawArrayUnsafe[activity.id] = actLateStart.IsMaxValue ? int.MaxValue : predActivityCalendar.GetWorkingMinutesBetween(remEarlyStart,
                                                                                                                                                actLateStart.Instant);
      actFinishTotalFloats.rawArrayUnsafe[activity.id] = actLateFinish.IsMaxValue ? int.MaxValue : predActivityCalendar.GetWorkingMinutesBetween(remEarlyFinish,
                                                                                                                                                  actLateFinish.Instant);
      return;
    }
    // Without a target, the project finish also bounds the activity. This is the working time from
    // its early finish to the project finish.
    int projectFinishFloat = predActivityCalendar.GetWorkingMinutesBetween(remEarlyFinish,
                                                                           forwardOutput.projectFinish);
    // An activity ending exactly at the project finish has its finish marked as driving, and as
    // driving an active date, whatever its links say.
    bool finishesAtProjectFinish = remEarlyFinish == forwardOutput.projectFinish;
    actWeakCriticality.rawArrayUnsafe[activity.id] = new WeakCriticality(startDrivesSucc,
      finishDrivesSucc || finishesAtProjectFinish,
      startDrivesActiveDate,
      finishDrivesActiveDate || finishesAtProjectFinish);
    Drarotro.Scheduling.InstantWithStability projectFinishInstant =
      Drarotro.Scheduling.InstantWithStability.CreateNoMaxValue(forwardOutput.projectFinish,
                                                                 true);
    System.ValueTuple<Drarotro.Scheduling.InstantWithStability, Drarotro.Scheduling.InstantWithStability> predLateDates2;

    if (activityEffectiveType == Drarotro.ActivityType.StartMilestone) {
      // For milestones, the project finish caps the single merged date. For other activities it
      // caps only the late finish.
      predLateDates2 = new System.ValueTuple<Drarotro.Scheduling.InstantWithStability, Drarotro.Scheduling.InstantWithStability>(earlier(earlier(logicalLateStart, projectFinishInstant), logicalLateFinish),
        Drarotro.Scheduling.InstantWithStability.MaxValue);
    } else if (activityEffectiveType == Drarotro.ActivityType.FinishMilestone) {
      predLateDates2 = new System.ValueTuple<Drarotro.Scheduling.InstantWithStability, Drarotro.Scheduling.InstantWithStability>(Drarotro.Scheduling.InstantWithStability.MaxValue,
        earlier(earlier(logicalLateStart, projectFinishInstant), logicalLateFinish));
    } else {
      predLateDates2 = new System.ValueTuple<Drarotro.Scheduling.InstantWithStability, Drarotro.Scheduling.InstantWithStability>(logicalLateStart,
        earlier(projectFinishInstant, logicalLateFinish));
    }
    System.ValueTuple<Drarotro.Scheduling.InstantWithStability, Drarotro.Scheduling.InstantWithStability> actLateDates2 = computeActivityLateDates(activity,
                                                                                                                                                     predActivityCalendar,
                                                                                                                                                     predLateDates2);
    Drarotro.Scheduling.InstantWithStability actLateStart2 = actLateDates2.Item1;
    Drarotro.Scheduling.InstantWithStability actLateFinish2 = actLateDates2.Item2;
    remLateStarts.rawArrayUnsafe[activity.id] = actLateStart2;
    remLateFinishes.rawArrayUnsafe[activity.id] = actLateFinish2;
    int startTotalFloat = actLateStart2.IsMaxValue ? int.MaxValue : predActivityCalendar.GetWorkingMinutesBetween(remEarlyStart,
                                                                                                                  actLateStart2.Instant);
    int lateFinishFloat = actLateFinish2.IsMaxValue ? int.MaxValue : predActivityCalendar.GetWorkingMinutesBetween(remEarlyFinish,
                                                                                                                   actLateFinish2.Instant);
    // The finish float is capped by the project-finish float. This applies even when the late
    // finish comes only from successors.
    int finishTotalFloat = System.Math.Min(projectFinishFloat, lateFinishFloat);
    actStartTotalFloats.rawArrayUnsafe[activity.id] = startTotalFloat;
    actFinishTotalFloats.rawArrayUnsafe[activity.id] = finishTotalFloat;
    // True when the project finish gives the tightest float. For example, a start float of 300 and
    // a finish float of 200 equal to the project-finish float of 200 give true.
    actTotalFloatDrivenByProjectFinish.rawArrayUnsafe[activity.id] = projectFinishFloat <= System.Math.Min(startTotalFloat, finishTotalFloat);
  }
}
}
