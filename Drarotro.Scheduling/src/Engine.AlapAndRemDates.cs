/*
 * Computes remaining start and finish dates for schedule activities, in minute-based integer time.
 * The two ALAP routines walk activities in topological-sort order from the active offset. Each
 * scans an activity's run of successor relationships and measures, in working minutes on that
 * activity's calendar, how much room the successors and the project finish leave. It then moves
 * unstarted as-late-as-possible activities later by the smallest of those gaps, rewriting early
 * starts and finishes in place. The remaining static methods return a (start, finish) pair: one
 * group clamps logical dates to the data date and to actual dates, and another applies start and
 * finish constraint dates to such a pair.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using Microsoft.FSharp.Core;
using static System.Math;
using static Drarotro.Scheduling.ScheduleInputs<int>;
using static Drarotro.ActivityType;
using static Drarotro.Scheduling.ActivityConstraintType;
using static Drarotro.RelationshipType;

namespace Drarotro.Scheduling
{
    public static partial class Engine
    {
        /// <summary>
        /// Pushes each unstarted activity with an as-late-as-possible constraint later by the
        /// working minutes its successors and the project finish leave free, and also fills the
        /// backward-start buffer that later activities in topological order read. Updates early
        /// starts and finishes in place and stores the resulting finish in postALAPProjectFinish.
        /// </summary>
        internal static void doALAPFinalizationSDARetainedLogic<a>(ScheduleInputs<a> schedule, bool isForwardImpulse, HashSet<int> pseudoShiftingActsOutput, ScheduleCalculationBuffers buffers, ForwardPassOutput output)
        {
            // Local aliases of the output arrays. projectFinish is a running maximum that is
            // written back to output.postALAPProjectFinish only after the loop, so
            // output.projectFinish itself keeps its incoming value for the whole pass.
            var projectFinish = output.projectFinish;
            var actRemEarlyStarts = output.actRemEarlyStarts;
            var actRemEarlyFinishes = output.actRemEarlyFinishes;
            // The backward-start buffer belongs to buffers, not output. It is read for successors
            // and written for the current activity.
            var actRemBackwardStarts = buffers.actBackwardRemStarts;
            var relDrivingDates = output.relDrivingDates;
            int index;
            // Positions before schedule.activeActivityOffset in the topological order are never
            // visited.
            var idxEnd = schedule.topoSortedActivityIds.Length - 1;
            for (index = schedule.activeActivityOffset;
                 index <= idxEnd;
                 ++index)
            {

                var activity = schedule.activities.rawArrayUnsafe[schedule.topoSortedActivityIds[index]];
                // The low three bits of exists_activityConstraint hold the constraint type. The
                // remaining bits, shifted right by 3, hold the constraint date, as the
                // constrained-dates method reads them.
                var isBCChangeRemainingLate = (ActivityConstraintType)(activity.exists_activityConstraint & 7) == ALAP;
                var calendar = schedule.calendars.rawArrayUnsafe[activity.calendarId];
                // int.MaxValue means "no limit yet". Each accumulator only ever shrinks through
                // Min. lateFinish and earlyIfNotStarted count working minutes, while
                // earlyIfStarted holds a date.
                var earlyIfStarted = int.MaxValue;
                var earlyIfNotStarted = int.MaxValue;
                var lateFinish = int.MaxValue;
                // A negative succsOffset means the activity has no successors. Otherwise the run
                // is contiguous and ends at the relationship that has bit 27 set.
                var succesorRelPtr = activity.succsOffset;
                while (succesorRelPtr >= 0)
                {
                    var relationship = schedule.successorRelationships[succesorRelPtr];
                    // Bits 25 and 26 of the packed relationship word give the relationship type.
                    var relationshipType = (RelationshipType)((relationship.exists_ignored_hasLag_unused_isFinal_relType_id >> 25) & 3);
                    // Only relationships whose top bit is set and whose bit 30 is clear contribute
                    // to the limits. A skipped relationship still advances the pointer and can
                    // still end the run.
                    if ((relationship.exists_ignored_hasLag_unused_isFinal_relType_id & (3 << 30)) == (1 << 31))
                    {
                        switch (relationshipType)
                        {
                            case FS:
                            case f2f:
                                if (isBCChangeRemainingLate)
                                {
                                    // FS picks the successor's backward start, and f2f its
                                    // early finish.
                                    var succEarlyDate = relationshipType is FS or s2s
                                        ? actRemBackwardStarts.rawArrayUnsafe[relationship.relatedId]
                                        : actRemEarlyFinishes.rawArrayUnsafe[relationship.relatedId];

                                    // The low 25 bits of the packed word index the
                                    // per-relationship driving dates.
                                    var driverDate = relDrivingDates.rawArrayUnsafe[(relationship.exists_ignored_hasLag_unused_isFinal_relType_id & ((1 << 25) - 1)) * 1];
                                    // lateFinish keeps the smallest working-minute gap from a
                                    // relationship's driving date to the successor date. It is
                                    // gathered only for ALAP activities, because no other activity
                                    // uses it.
                                    lateFinish = Min(lateFinish, calendar.GetWorkingMinutesBetweenForPotentialNegativeStart(driverDate, succEarlyDate));
                                }
                                break;
                            // For s2s, the successor date is always the successor's backward
                            // start.
                            case s2s:
                            {
                                // With ignoreRetainedLogicForStartToStart set, an activity that
                                // has an actual start drops out of s2s, leaving earlyIfStarted
                                // untouched for this relationship.
                                if (schedule.ignoreRetainedLogicForStartToStart
                                    && activity.actualStartR < int.MaxValue)
                                {
                                    break;
                                }

                                var succEarlyDate = relationshipType is FS or s2s
                                    ? actRemBackwardStarts.rawArrayUnsafe[relationship.relatedId]
                                    : actRemEarlyFinishes.rawArrayUnsafe[relationship.relatedId];

                                // earlyIfStarted is a date taken straight from the successor, not
                                // a gap. It only matters later, for activities that already have
                                // an actual start.
                                earlyIfStarted = Min(earlyIfStarted, succEarlyDate);
                                if (isBCChangeRemainingLate)
                                {
                                    var driverDate = relDrivingDates.rawArrayUnsafe[(relationship.exists_ignored_hasLag_unused_isFinal_relType_id & ((1 << 25) - 1)) * 1];
                                    earlyIfNotStarted = Min(earlyIfNotStarted, calendar.GetWorkingMinutesBetweenForPotentialNegativeStart(driverDate, succEarlyDate));
                                }
                            }

                                break;
                            default:
                            {
                                // Types other than FS, f2f and s2s fall here. Since they are
                                // neither FS nor s2s, the successor's early finish is read.
                                var succEarlyDate = relationshipType is FS or s2s
                                    ? actRemBackwardStarts.rawArrayUnsafe[relationship.relatedId]
                                    : actRemEarlyFinishes.rawArrayUnsafe[relationship.relatedId];

                                earlyIfStarted = Min(earlyIfStarted, succEarlyDate);
                                if (isBCChangeRemainingLate)
                                {
                                    var driverDate = relDrivingDates.rawArrayUnsafe[(relationship.exists_ignored_hasLag_unused_isFinal_relType_id & ((1 << 25) - 1)) * 1];
                                    earlyIfNotStarted = Min(earlyIfNotStarted, calendar.GetWorkingMinutesBetweenForPotentialNegativeStart(driverDate, succEarlyDate));
                                } 
                            }


                                break;


                        }

                    }

                    // The end bit is tested after the relationship has been handled, so the last
                    // relationship in the run is counted too.
                    ++succesorRelPtr;
                    if ((relationship.exists_ignored_hasLag_unused_isFinal_relType_id & (1 << 27)) != 0)
                    {
                        break;
                    }
                }
                
                // Only ALAP activities without an actual start (int.MaxValue) are moved.
                if (isBCChangeRemainingLate
                    && activity.actualStartR == int.MaxValue)
                {
                    // The gap to the finish is measured against output.projectFinish as it was
                    // before this pass. A later finish produced by shifting an earlier activity
                    // therefore gives later activities no extra room.
                    var beforeProjFinish = calendar.GetWorkingMinutesBetween(actRemEarlyFinishes.rawArrayUnsafe[activity.id], output.projectFinish);
                    // Example: a successor gap of 120 minutes in lateFinish, 60 in
                    // earlyIfNotStarted and 480 minutes to the project finish gives a 60-minute
                    // extension. With no successors, both limits stay int.MaxValue and the
                    // activity moves right up to the project finish.
                    var extensionMinutes = Min(Min(earlyIfNotStarted, lateFinish), beforeProjFinish);
                    // A zero or negative result leaves the dates unchanged, so ALAP never pulls an
                    // activity earlier.
                    if (extensionMinutes > 0)
                    {
                        int realTimeStart, realTimeFinish;
                        // The low three bits of predsOffset_activityType hold the activity type
                        // code. Code 1 puts both dates on the shifted start, code 2 puts both on
                        // the shifted finish, and every other code shifts the two dates
                        // separately.
                        switch ((activity.predsOffset_activityType & 7) - 1)
                        {
                            case 0:
                                // Each shift converts to working time, adds the extension there,
                                // and converts back to real time, so nonworking periods are
                                // skipped.
                                realTimeStart = calendar.ToRealTimeStart(calendar.ToWorkingTime(actRemEarlyStarts.rawArrayUnsafe[activity.id]) + extensionMinutes);
                                realTimeFinish = realTimeStart;
                                break;
                            case 1:
                                realTimeFinish = calendar.ToRealTimeFinish(calendar.ToWorkingTime(actRemEarlyFinishes.rawArrayUnsafe[activity.id]) + extensionMinutes);
                                realTimeStart = realTimeFinish;
                                break;
                            default:
                                realTimeStart = calendar.ToRealTimeStart(calendar.ToWorkingTime(actRemEarlyStarts.rawArrayUnsafe[activity.id]) + extensionMinutes);
                                // The shifted finish is kept no earlier than the shifted start.
                                realTimeFinish = Max(realTimeStart, calendar.ToRealTimeFinish(calendar.ToWorkingTime(actRemEarlyFinishes.rawArrayUnsafe[activity.id]) + extensionMinutes));
                                break;
                        }
                        // The project finish only grows, so an activity shifted up to the finish
                        // bound never lowers it.
                        projectFinish = Max(projectFinish, realTimeFinish);
                        actRemEarlyStarts.rawArrayUnsafe[activity.id] = realTimeStart;
                        actRemEarlyFinishes.rawArrayUnsafe[activity.id] = realTimeFinish;
                        // Only in the forward-impulse case are moved activities reported to the
                        // caller's set.
                        if (isForwardImpulse)
                        {
                            pseudoShiftingActsOutput.Add(activity.id);
                        }
                    }
                }
                
                // Written for every visited activity, moved or not. This is the value read as the
                // successor date in the FS and s2s cases by any activity that lists this one as a
                // successor.
                var earlyBasedOnRels = actRemEarlyStarts.rawArrayUnsafe[activity.id];
                // A started activity takes the earlier of its early start and earlyIfStarted.
                // Example: an early start of 900 and an s2s successor at 700 store 700. An
                // unstarted activity stores its early start, which is the shifted start if it was
                // moved.
                actRemBackwardStarts.rawArrayUnsafe[activity.id] = activity.actualStartR switch
                {
                    < int.MaxValue => Min(earlyBasedOnRels, earlyIfStarted),
                    _ => earlyBasedOnRels,
                };
            }
            // Publishes the largest finish seen in the pass, or the incoming project finish if
            // nothing moved beyond it.
            output.postALAPProjectFinish = projectFinish;
        }

        /// <summary>
        /// Same shifting as the function above, but it reads successor early starts directly
        /// instead of a backward-start buffer. Because of that, it needs no buffers and skips every
        /// activity that is not an unstarted as-late-as-possible activity.
        /// </summary>
        internal static void doALAPFinalizationAlternate<a>(ScheduleInputs<a> schedule, bool isForwardImpulse, HashSet<int> pseudoShiftingActsOutput, ForwardPassOutput output)
        {
            // projectFinish is a local running maximum, published only at the end.
            // output.projectFinish stays fixed as the bound for every activity.
            var projectFinish = output.projectFinish;
            var actRemEarlyStarts = output.actRemEarlyStarts;
            var actRemEarlyFinishes = output.actRemEarlyFinishes;
            var relDrivingDates = output.relDrivingDates;
            int index;
            var idxEnd = schedule.topoSortedActivityIds.Length - 1;
            for (index = schedule.activeActivityOffset;
                 index <= idxEnd;
                 ++index)
            {

                // Filters come first, so unconstrained or already started activities cost no
                // successor scan.
                var activity = schedule.activities.rawArrayUnsafe[schedule.topoSortedActivityIds[index]];
                var isBCChangeRemainingLate = (ActivityConstraintType)(activity.exists_activityConstraint & 7) == ALAP;
                if (!isBCChangeRemainingLate)
                {
                    continue;
                }

                if(activity.actualStartR < int.MaxValue)
                {
                    continue;
                }
                // The calendar is the activity's own, so every gap below is counted in that
                // calendar's working minutes.
                var calendar = schedule.calendars.rawArrayUnsafe[activity.calendarId];
                var earlyIfNotStarted = int.MaxValue;
                var lateFinish = int.MaxValue;
                var succesorRelPtr = activity.succsOffset;
                // The successor run is walked exactly as in the method above: a negative offset
                // means none, and bit 27 ends the run.
                while (succesorRelPtr >= 0)
                {
                    var relationship = schedule.successorRelationships[succesorRelPtr];
                    var relationshipType = (RelationshipType)((relationship.exists_ignored_hasLag_unused_isFinal_relType_id >> 25) & 3);
                    // Only relationships with bit 31 set and bit 30 clear count.
                    if ((relationship.exists_ignored_hasLag_unused_isFinal_relType_id & (3 << 30)) == (1 << 31))
                    {
                        // FS and s2s compare against the successor's current early start; the
                        // other types compare against its early finish. These values are whatever
                        // is stored when this activity is visited.
                        var succEarlyDate = relationshipType is FS or s2s
                            ? actRemEarlyStarts.rawArrayUnsafe[relationship.relatedId]
                            : actRemEarlyFinishes.rawArrayUnsafe[relationship.relatedId];

                        switch (relationshipType)
                        {
                            case FS:
                            case f2f:
                            {
                                // The low 25 bits select this relationship's driving date.
                                var driverDate = relDrivingDates.rawArrayUnsafe[(relationship.exists_ignored_hasLag_unused_isFinal_relType_id & ((1 << 25) - 1)) * 1];
                                lateFinish = Min(lateFinish, calendar.GetWorkingMinutesBetweenForPotentialNegativeStart(driverDate, succEarlyDate));
                            }
                                break;
                            // Every type except FS and f2f, including s2s, goes into
                            // earlyIfNotStarted. Only the smaller of the two values matters in the
                            // end.
                            default:
                            {
                                var driverDate = relDrivingDates.rawArrayUnsafe[(relationship.exists_ignored_hasLag_unused_isFinal_relType_id & ((1 << 25) - 1)) * 1];
                                earlyIfNotStarted = Min(earlyIfNotStarted, calendar.GetWorkingMinutesBetweenForPotentialNegativeStart(driverDate, succEarlyDate));
                            }
                                break;
                        }

                    }

                    ++succesorRelPtr;
                    if ((relationship.exists_ignored_hasLag_unused_isFinal_relType_id & (1 << 27)) != 0)
                    {
                        break;
                    }
                }

                // As above, the room to the finish uses the incoming project finish, not the
                // running maximum.
                var beforeProjFinish = calendar.GetWorkingMinutesBetween(actRemEarlyFinishes.rawArrayUnsafe[activity.id], output.projectFinish);
                // Example: FS gaps of 300 and 90 minutes give lateFinish 90. An s2s gap of 45
                // gives earlyIfNotStarted 45. With 240 minutes left before the project finish, the
                // activity moves 45 working minutes.
                var extensionMinutes = Min(Min(earlyIfNotStarted, lateFinish), beforeProjFinish);
                // A gap of zero or less leaves the activity where it is.
                if (extensionMinutes > 0)
                {
                    int realTimeStart, realTimeFinish;
                    // Type code 1 puts both dates on the shifted start, code 2 puts both on the
                    // shifted finish, and other codes shift both dates, with the finish kept no
                    // earlier than the start.
                    switch ((activity.predsOffset_activityType & 7) - 1)
                    {
                        case 0:
                            realTimeStart = calendar.ToRealTimeStart(calendar.ToWorkingTime(actRemEarlyStarts.rawArrayUnsafe[activity.id]) + extensionMinutes);
                            realTimeFinish = realTimeStart;
                            break;
                        case 1:
                            realTimeFinish = calendar.ToRealTimeFinish(calendar.ToWorkingTime(actRemEarlyFinishes.rawArrayUnsafe[activity.id]) + extensionMinutes);
                            realTimeStart = realTimeFinish;
                            break;
                        default:
                            realTimeStart = calendar.ToRealTimeStart(calendar.ToWorkingTime(actRemEarlyStarts.rawArrayUnsafe[activity.id]) + extensionMinutes);
                            realTimeFinish = Max(realTimeStart, calendar.ToRealTimeFinish(calendar.ToWorkingTime(actRemEarlyFinishes.rawArrayUnsafe[activity.id]) + extensionMinutes));
                            break;
                    }
                    // The dates are overwritten in place, so successors visited later in this pass
                    // see the moved dates.
                    projectFinish = Max(projectFinish, realTimeFinish);
                    actRemEarlyStarts.rawArrayUnsafe[activity.id] = realTimeStart;
                    actRemEarlyFinishes.rawArrayUnsafe[activity.id] = realTimeFinish;
                    // Moved activities are recorded only when isForwardImpulse is true.
                    if (isForwardImpulse)
                    {
                        pseudoShiftingActsOutput.Add(activity.id);
                    }
                }

            }
            // Stores the largest finish produced, never less than the incoming project finish.
            output.postALAPProjectFinish = projectFinish;
        }

        /// <summary>
        /// Returns (remaining start, remaining finish) built from the logical dates, clamped by the
        /// data date or the actual dates. Actual dates equal to int.MaxValue mean "not recorded".
        /// The optional dictionary can replace the logical finish of unfinished activities.
        /// </summary>
        public static (int, int) forwardPassComputePreconstrainedRemDatesP6(int dataDate,
                                                                            int logicalStart,
                                                                            int logicalFinish,
                                                                            ActivityInputs activity,
                                                                            ActivityType activityType,
                                                                            Calendars.ProcessedCalendar calendar,
                                                                            int remDuration,
                                                                            Dictionary<int, int>? trueRemFinishesForActivitiesAffectedByP6Bug)
        {
            int predictedRemainingStart, remStart, remFinish;
            // For a finish milestone, both returned dates end up equal.
            if (activityType == ActivityType.FinishMilestone)
            {
                // With an actual finish, the remaining finish is the logical finish raised to the
                // earlier of the data date and the actual finish. Example: data date 500, actual
                // finish 300 and logical finish 250 give 300.
                if (activity.actualFinishR < int.MaxValue)
                {
                    remStart = activity.actualFinishR;
                    predictedRemainingStart = (dataDate < remStart ? dataDate : remStart);
                    remFinish = (logicalFinish < predictedRemainingStart ? predictedRemainingStart : logicalFinish);
                }
                else
                {
                    // Without an actual finish, the milestone is placed no earlier than the data
                    // date and then moved by the calendar's ShiftToNextStartOrFinish.
                    remFinish = calendar.ShiftToNextStartOrFinish(logicalFinish < dataDate ? dataDate : logicalFinish);
                }

                // Overwrites the remStart assigned above, so the milestone's start always equals
                // its finish.
                remStart = remFinish;
            }
            else
            {
                (int remStart, int remFinish) func()
                {
                    // The local function returns the pair for every non-milestone activity. The
                    // branch taken depends on which actual dates are recorded.
                    if (activity.actualFinishR < int.MaxValue)
                    {
                        if (activity.actualStartR < int.MaxValue)
                        {
                            var actualStart = activity.actualStartR;
                            var actualFinish = activity.actualFinishR;
                            // The start is raised to the actual start. The finish is first raised
                            // to the start, then to the actual finish. Example: logical start 100,
                            // logical finish 90 and actual finish 150 give (100 or the actual
                            // start, 150).
                            return (logicalStart < actualStart
                                        ? actualStart
                                        : logicalStart,
                                    (logicalStart < logicalFinish
                                         ? logicalFinish
                                         : logicalStart) is var x && x < actualFinish
                                        ? actualFinish
                                        : x);
                        }
                        else
                        {
                            // With no actual start, the actual finish stands in for both bounds.
                            // When remaining duration is nonzero, the finish bound is moved one
                            // working minute past it.
                            var actualFinish = remDuration == 0
                                ? activity.actualFinishR
                                : calendar.ToRealTimeFinish(calendar.ToWorkingTime(activity.actualFinishR) + 1);

                            return (logicalStart < activity.actualFinishR
                                        ? activity.actualFinishR
                                        : logicalStart,
                                    (logicalStart < logicalFinish
                                         ? logicalFinish
                                         : logicalStart) is var x && x < actualFinish ? actualFinish : x);
                        }
                    }
                    else
                    {
                        // A null dictionary is allowed. A matching entry replaces the logical
                        // finish before clamping.
                        if (trueRemFinishesForActivitiesAffectedByP6Bug is not null && trueRemFinishesForActivitiesAffectedByP6Bug.TryGetValue(activity.id, out var value))
                        {
                            logicalFinish = value;
                        }

                        // An activity with no actual finish is not clamped by its actual start.
                        // Example: logical start 100 with data date 500 gives start 500, and
                        // logical finish 400 is then raised to 500.
                        var remStart = logicalStart < dataDate ? dataDate : logicalStart;
                        var remFinish = logicalFinish < remStart
                            ? remStart
                            : logicalFinish;
                        return (remStart, remFinish);
                    }

                }

                var x = func();
                remStart = x.Item1;
                remFinish = x.Item2;
            }


            return (remStart, remFinish);
        }

        /// <summary>
        /// Returns the same kind of (start, finish) pair as the method above. Here activity flag
        /// bits 8 and 16 can substitute schedule.periodStartDataDate for the actual start and the
        /// actual finish, respectively.
        /// </summary>
        internal static (int, int) forwardPassComputePreconstrainedRemDatesSDA<a>(ScheduleInputs<a> schedule,
                                                                                  int dataDate,
                                                                                  int logicalStart,
                                                                                  int logicalFinish,
                                                                                  ActivityInputs activity,
                                                                                  ActivityType activityType,
                                                                                  Calendars.ProcessedCalendar calendar,
                                                                                  int remDuration,
                                                                                  bool hasBackwardImpulse)
        {
            int predictedRemainingStart, remStart, remFinish;
            if (activityType == ActivityType.FinishMilestone)
            {
                if (activity.actualFinishR < int.MaxValue)
                {
                    // With flag bit 16 set, the period-start data date replaces the actual finish
                    // as the lower bound of the milestone's finish.
                    var periodStartDataDate = schedule.periodStartDataDate;
                    var remStart2 = (activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 16) != 0
                        ? periodStartDataDate
                        : activity.actualFinishR;

                    predictedRemainingStart = remStart2;
                    remFinish = (logicalFinish < predictedRemainingStart ? predictedRemainingStart : logicalFinish);
                }
                else
                {
                    // An unfinished milestone is placed no earlier than the data date and then
                    // moved by ShiftToNextStartOrFinish. Its start is set to this finish just
                    // below.
                    remFinish = calendar.ShiftToNextStartOrFinish(logicalFinish < dataDate ? dataDate : logicalFinish);
                }

                remStart = remFinish;
            }
            else
            {
                // A negative logical finish is handled before the actual-date checks. The pair is
                // then always clamped by the flag-chosen actual start and finish, whether or not
                // those are recorded.
                if (logicalFinish < 0)
                {
                    (int remStart, int remFinish) func()
                    {
                        var periodStartDataDate = schedule.periodStartDataDate;
                        var predFirst = (activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 8) != 0 ? periodStartDataDate : activity.actualStartR;
                        var predLast = (activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 16) != 0
                            ? periodStartDataDate
                            : activity.actualFinishR;
                        // The start is at least predFirst. The finish is at least the start and at
                        // least predLast.
                        return (logicalStart < predFirst ? predFirst : logicalStart, (logicalStart < logicalFinish ? logicalFinish : logicalStart) is var x && x < predLast ? predLast : x);
                    }
                    var x = func();
                    remStart = x.Item1;
                    remFinish = x.Item2;
                }
                else if (activity.actualFinishR < int.MaxValue)
                {
                    // Finished activity: the start is bounded by the actual start, or by the
                    // period-start data date when bit 8 is set. The finish is bounded by the
                    // actual finish, or by that date when bit 16 is set.
                    var remStart2 = schedule.periodStartDataDate;
                    var actualStart = (activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 8) != 0
                        ? remStart2
                        : activity.actualStartR;
                    var remStart3 = schedule.periodStartDataDate;
                    var actualFinish = (activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 16) != 0
                        ? remStart3
                        : activity.actualFinishR;
                    remStart = logicalStart < actualStart ? actualStart : logicalStart;
                    remFinish = (logicalStart < logicalFinish ? logicalFinish : logicalStart) is var x && x < actualFinish ? actualFinish : x;
                }
                else if (activity.actualStartR == int.MaxValue)
                {
                    // Not started: both dates are held at or after the data date, and the finish
                    // at or after the start.
                    remStart = logicalStart < dataDate ? dataDate : logicalStart;
                    remFinish = logicalFinish < remStart ? remStart : logicalFinish;
                }
                else
                {
                    // Started but not finished: the start is bounded as in the finished case.
                    var remStart4 = (activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 8) != 0 ?
                            schedule.periodStartDataDate :
                            activity.actualStartR;
                    var remFinish2 = (activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 16) != 0 ?
                            schedule.periodStartDataDate :
                            activity.actualFinishR;
                    // The finish bound is the flag-chosen finish date, moved one working minute
                    // later when remaining duration is nonzero, as in the other method's
                    // unstarted-but-finished case.
                    var actualFinish = remDuration == 0
                        ? remFinish2
                        : calendar.ToRealTimeFinish(calendar.ToWorkingTime(remFinish2) + 1);

                    remStart = logicalStart < remStart4 ? remStart4 : logicalStart;
                    remFinish = (logicalStart < logicalFinish ? logicalFinish : logicalStart) is var x && x < actualFinish ? actualFinish : x;
                }

            }

            return (remStart, remFinish);
        }

        /// <summary>
        /// Applies the activity's constraint to an incoming (remStart, remFinish) pair and returns
        /// the adjusted pair. Constraint types not handled below return the pair unchanged.
        /// </summary>
        public static (int, int) forwardPassComputeConstrainedRemDatesRetainedLogic(int dataDate,
                                                                                    ActivityInputs activity,
                                                                                    ActivityType activityType,
                                                                                    ActivityConstraintType constraintType,
                                                                                    Calendars.ProcessedCalendar calendar,
                                                                                    int remDuration,
                                                                                    int remStart,
                                                                                    int remFinish,
                                                                                    bool hasBackwardImpulse)
        {
            switch (constraintType)
            {
                case MandatoryStart:
                {
                    // The constraint date is bits 3 to 30 of exists_activityConstraint. A
                    // mandatory start is never placed before the data date.
                    int constraintDate = (activity.exists_activityConstraint & (int.MaxValue)) >> 3,
                        trueConstraintDate = (constraintDate < dataDate ? dataDate : constraintDate);
                    int workingConstraintDate = calendar.ToWorkingTime(trueConstraintDate);
                    // A backward impulse converts the working instant as a finish. Otherwise flag
                    // bit 32 moves the real date with ShiftToNextStartOrFinish, and in all other
                    // cases it is converted as a start.
                    remStart = (
                        hasBackwardImpulse
                            ? calendar.ToRealTimeFinish(workingConstraintDate)
                            : (activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) != 0
                                ? calendar.ShiftToNextStartOrFinish(trueConstraintDate)
                                : calendar.ToRealTimeStart(workingConstraintDate));

                    // The finish lies remDuration working minutes after the constrained working
                    // instant and is never earlier than the start. Example: constraint at working
                    // minute 1000 with 240 minutes remaining gives a finish at the real finish of
                    // minute 1240.
                    var validRemFinish = calendar.ToRealTimeFinish(workingConstraintDate + remDuration);
                    remFinish = (remStart < validRemFinish
                                     ? validRemFinish
                                     : remStart);

                    break;
                }
                case MandatoryFinish:
                {
                    // For a finish milestone, both dates are the data-date-clamped constraint date
                    // moved by ShiftToNextStartOrFinish.
                    int constraintDate = (activity.exists_activityConstraint & (int.MaxValue)) >> 3;
                    if (activityType == ActivityType.FinishMilestone)
                    {
                        remStart = (calendar.ShiftToNextStartOrFinish(constraintDate < dataDate ? dataDate : constraintDate));
                        remFinish = remStart;
                    }
                    else
                    {
                        // For other activity types, the constraint date becomes the start,
                        // computed exactly as in MandatoryStart, and the finish comes remDuration
                        // working minutes later.
                        int trueConstraintDate = (constraintDate < dataDate ? dataDate : constraintDate);
                        int workingConstraintDate = calendar.ToWorkingTime(trueConstraintDate);
                        remStart = (
                            hasBackwardImpulse
                                ? calendar.ToRealTimeFinish(workingConstraintDate)
                                : (activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) != 0
                                    ? calendar.ShiftToNextStartOrFinish(trueConstraintDate)
                                    : calendar.ToRealTimeStart(workingConstraintDate));

                        var validRemFinish = calendar.ToRealTimeFinish(workingConstraintDate + remDuration);
                        remFinish = (remStart < validRemFinish
                                         ? validRemFinish
                                         : remStart);
                    }

                    break;
                }
                case StartOnOrAfter:
                {
                    int constraintDate = (activity.exists_activityConstraint & (int.MaxValue)) >> 3;
                    // The pair changes only when the raw constraint date is later than the
                    // incoming start. The data-date clamp is applied only after that test.
                    if (constraintDate > remStart)
                    {
                        int trueConstraintDate = (constraintDate < dataDate ? dataDate : constraintDate);
                        int workingConstraintDate = calendar.ToWorkingTime(trueConstraintDate);
                        remStart = (
                            hasBackwardImpulse
                                ? calendar.ToRealTimeFinish(workingConstraintDate)
                                : (activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) != 0
                                    ? calendar.ShiftToNextStartOrFinish(trueConstraintDate)
                                    : calendar.ToRealTimeStart(workingConstraintDate));

                        var validRemFinish = calendar.ToRealTimeFinish(workingConstraintDate + remDuration);
                        remFinish = (remStart < validRemFinish
                                         ? validRemFinish
                                         : remStart);
                    }

                    break;
                }
                case FinishOnOrAfter:
                {
                    int constraintDate = (activity.exists_activityConstraint & (int.MaxValue)) >> 3;
                    // The constraint date is not clamped to the data date here.
                    int workingConstraintDate = calendar.ToWorkingTime(constraintDate);
                    int constrainedStart;
                    if (activityType == ActivityType.FinishMilestone)
                    {
                        constrainedStart = calendar.ShiftToNextStartOrFinish(constraintDate);
                    }
                    else
                    {
                        // The start is counted back remDuration working minutes from the
                        // constraint. Example: working minute 1000 with 300 remaining starts at
                        // minute 700. With 1200 remaining the result is negative, so the start
                        // becomes 0.
                        int trueConstraintDate = workingConstraintDate - remDuration;
                        // A backward impulse or flag bit 32 converts the start as a finish
                        // instant; otherwise it is converted as a start instant.
                        constrainedStart = (
                            trueConstraintDate < 0
                                ? 0
                                : (hasBackwardImpulse || (activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) != 0)
                                ? calendar.ToRealTimeFinish(trueConstraintDate)
                                : calendar.ToRealTimeStart(trueConstraintDate));
                    }

                    // The constrained finish is the constraint instant itself, raised to the
                    // constrained start if that is later.
                    var validRemFinish = calendar.ToRealTimeFinish(workingConstraintDate);
                    var constrainedFinish = (constrainedStart < validRemFinish
                                                 ? validRemFinish
                                                 : constrainedStart);
                    // The constrained pair replaces both incoming dates only when it finishes
                    // later. Otherwise the incoming pair is returned untouched.
                    if (constrainedFinish > remFinish)
                    {
                        return (constrainedStart, constrainedFinish);
                    }

                    break;
                }
                // All other constraint types, including as late as possible, leave the dates as
                // they are here.
                default:
                    break;
            }

            return (remStart, remFinish);
        }

        /// <summary>
        /// A single HashSet instance shared by every caller of this static property. It stays empty
        /// only as long as nobody adds to it.
        /// </summary>
        public static HashSet<int> emptyActIdsSet { get; } = new HashSet<int>();
    }
}
