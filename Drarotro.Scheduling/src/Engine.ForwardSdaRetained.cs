/*
 * Runs one forward scheduling pass over the active activities in the order given by
 * topoSortedActivityIds and writes each activity's remaining early start, remaining early finish
 * and status into the ForwardPassOutput arrays. For each existing activity it gets logical dates
 * from one of two helpers, chosen by lag calendar mode, and clamps them against actual dates and
 * the data date. It then applies a start or finish constraint when one is set, and, only after a
 * forward impulse, measures how far each predecessor relationship is from driving the activity so
 * it can refresh the shifting statuses and jump minima in ImpulseData. Predecessor statuses and
 * dates are read from the same shared arrays the loop writes, so results depend on visiting order.
 * After the loop it sets the project finish, then either runs ALAP finalization or copies that
 * finish, and after a forward impulse stores the three minima.
 */
using Microsoft.FSharp.Core;
using System;

namespace Drarotro.Scheduling
{
    public static partial class Engine
    {
        /// <summary>
        /// The impulse argument selects one of three modes for the whole pass; prevActLateFinishes
        /// is read only to decide whether a continuing activity is unmovable, and buffers is used
        /// only by the ALAP finalization call at the end.
        /// </summary>
        internal static void forwardPassSDARetainedLogic<a>(bool finalizeALAPs, ScheduleInputs<a> schedule, ScheduleCalculationBuffers buffers, ForwardPassOutput output, UtilFs.Collections.TypedIndexArray<InstantWithStability> prevActLateFinishes, Impulse impulse, ImpulseData impulseData)
        {
            // Activity flag bits
            const int IsConstrainedFlag = 0b100;
            // These bits live in the single flags byte of the flattened activity. When a "started
            // in future" or "finished in future" bit is set, the matching actual date is replaced
            // by schedule.periodStartDataDate wherever the pass compares against actual dates.
            const int WasStartedInFutureFlag = 0b1000;
            const int WasFinishedInFutureFlag = 0b10000;
            const int StableOnFinishMinutesFlag = 0b100000;

            // Shifting status bits
            const int StartIsShifting = 0b1;
            // The shifting bits are tested on ActShiftingStatus.ShiftingFlags of predecessors.
            // Start and finish bits matter for predecessors with actual dates; the potential-start
            // bit matters for predecessors that have not started.
            const int FinishIsShifting = 0b10;
            const int PotentialStartIsShifting = 0b100;

            // Relationship bits
            const int RelationshipExistsAndIgnoredMask = unchecked((int)0xC0000000);
            // A relationship word packs, from the top, an exists bit (31), an ignored bit (30), a
            // has-lag bit (29), the relationship type in bits 25 and 26, and a 25-bit relationship
            // index in bits 0 to 24 that addresses relDrivingDates and remLags.
            const int RelationshipHasLagFlag = 0x20000000;
            // 0x1FFFFFF keeps the low 25 bits, so relationship indexes range from 0 to 33,554,431.
            const int RelationshipIdMask = 0x1FFFFFF;

            var dataDate = schedule.dataDate;
            // The data date used by this pass is recorded on the output so later stages read the
            // same value the dates here were clamped against.
            output.inputDataDate = dataDate;
            // These locals alias arrays owned by the output object. Every write below goes
            // straight into the output, and reads of a predecessor's entries see whatever the loop
            // has already written in this pass.
            var actualRemainingEarlyStartsByActivityId = output.actRemEarlyStarts;
            var actualRemainingEarlyFinishesByActivityId = output.actRemEarlyFinishes;
            var actualStatusesByActivityId = output.actStatuses;
            var drivingDatesByRelIndex = output.relDrivingDates;
            var actualLogicalEarlyStartsByActivityId = output.actLogicalEarlyStarts;
            // Remaining lags are indexed by the relationship index taken from the low 25 bits of
            // each relationship word, not by activity id.
            var remainingLagsByRelId = schedule.remLags;
            // The collection is emptied at the start of every call, so nothing left from an
            // earlier pass survives into this one.
            output.trueRemFinishesForActivitiesAffectedByP6Bug.Clear();
            bool forwardPassIsAfterABackwardOne;
            bool forwardPassIsAfterAForwardOne;
            // The impulse decides which of two booleans is set: after a backward impulse, earlier
            // shifting statuses feed wasPotentialIsShifting; after a forward impulse, the shifting
            // analysis block runs and the minima are published at the end.
            switch (impulse)
            {
                case Impulse.None:
                    forwardPassIsAfterABackwardOne = false;
                    forwardPassIsAfterAForwardOne = false;
                    break;
                case Impulse.Backward:
                    forwardPassIsAfterABackwardOne = true;
                    forwardPassIsAfterAForwardOne = false;
                    break;
                case Impulse.Forward:
                    // Only a forward impulse clears this set, before it is handed to ALAP
                    // finalization; in the other modes it keeps its previous contents.
                    impulseData.PseudoShiftingAlapActs.Clear();
                    forwardPassIsAfterABackwardOne = false;
                    forwardPassIsAfterAForwardOne = true;
                    break;
                default:
                    // Any impulse value other than the three handled cases stops the pass before
                    // any activity is touched.
                    throw new Exception("impossible");
            }
            
            // The impulseData collections are bound to local names that differ from their field
            // names. MinRemainingBeforeStall is read to test for dangling activities,
            // EligibleForFinishImpulse receives isUnmovable, and IsBeingPushed receives whether
            // the shifting distance is zero.
            var volatileElementsByActivityId = impulseData.MinRemainingBeforeStall;
            var volatileElementIsUnmovableByActivityId = impulseData.EligibleForFinishImpulse;
            var shiftingDistanceIsZeroByActivityId = impulseData.IsBeingPushed;
            var shiftingStatusesByActivityId = impulseData.ShiftingStatuses;
            var potentialIsShiftingActivityIds = impulseData.PseudoShiftingAlapActs;
            // Switchback entries are appended here when an activity's stable-on-finish-minutes bit
            // is cleared during shifting analysis; the list is not cleared in this method.
            var switchbacksCache = impulseData.StableOnFinishSwitchbacks;

            // The three minima start at Int32.MaxValue, so a pass in which nothing contributes
            // publishes Int32.MaxValue for each.
            var minPotentialIsShiftingChange = Int32.MaxValue;
            var minStartJump = Int32.MaxValue;
            var minFinishJump = Int32.MaxValue;
            // The two maxima start at Int32.MinValue, which is used after the loop as the "no such
            // activity" marker when choosing the project finish.
            var maxRemainingFinish = Int32.MinValue;
            var maxActualFinish = Int32.MinValue;

            // Activities before activeActivityOffset are skipped entirely; their output entries
            // are left untouched by this pass.
            for (var i = schedule.activeActivityOffset; i <= schedule.topoSortedActivityIds.Length - 1; i++)
            {
                var activities = schedule.activities;
                
                var activityId = schedule.topoSortedActivityIds[i];
                var flattenedActivity = activities.rawArrayUnsafe[activityId];
                // The exists bit is the sign bit of exists_activityConstraint, so the test is a
                // nonzero result of masking with Int32.MinValue. Non-existing activities get no
                // output writes at all.
                var activityExists = (flattenedActivity.exists_activityConstraint & Int32.MinValue) != 0;
                if (activityExists)
                {
                    // Predecessor lag calendar mode uses computeLogicalDatesSDARetainedLogic; any
                    // other mode uses the nonstandard-lag-calendar variant. Both receive the
                    // shifting statuses and output, so they see predecessor results already
                    // written in this pass.
                    var (logicalStart, logicalFinish) = schedule.lagCalendarMode == LagCalendarMode.Predecessor ? computeLogicalDatesSDARetainedLogic<a>(impulse, shiftingStatusesByActivityId, schedule, flattenedActivity, output) : computeLogicalDatesSDARetainedLogicNonstandardLagCalendar<a>(impulse, shiftingStatusesByActivityId, schedule, flattenedActivity, output);
                    // The activity type is held in the low three bits of predsOffset_activityType,
                    // and the constraint type in the low three bits of exists_activityConstraint.
                    var activityType = (ActivityType)(flattenedActivity.predsOffset_activityType & 0b111);
                    var constraintType = (ActivityConstraintType)(flattenedActivity.exists_activityConstraint & 0b111);
                    var calendars = schedule.calendars;
                    var activityCalendarId = flattenedActivity.calendarId;
                    var processedCalendar = calendars.rawArrayUnsafe[activityCalendarId];
                    var activityRemainingDuration = flattenedActivity.rd;
                    // The flags byte is copied once here, so later checks in this iteration use
                    // these values even if the activity's flags are changed further down.
                    var activityFlags = flattenedActivity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt;
                    // This is true only after a backward impulse and only when the activity's
                    // stored status has the finish bit or the potential-start bit set. It switches
                    // the start alignment below from ToRealTimeStart to ToRealTimeFinish.
                    var wasPotentialIsShifting = forwardPassIsAfterABackwardOne
                        && (shiftingStatusesByActivityId.rawArrayUnsafe[flattenedActivity.id].ShiftingFlags & (FinishIsShifting | PotentialStartIsShifting)) != 0;
                    
                    int logicalStartWithRetainedLogic;
                    int logicalFinishWithRetainedLogic;
                    // Retained-logic dates come from one of three routes: finish milestones
                    // collapse to a single date, activities with a non-negative logical finish are
                    // clamped against actuals or sent to ComputeBackwardImpulseWindow, and a
                    // negative logical finish goes to SchedulePeriodWindow.
                    if (activityType == ActivityType.FinishMilestone)
                    {
                        int milestoneDate;
                        // A completed finish milestone keeps the later of its logical finish and
                        // its actual finish. An incomplete one is clamped to the data date first
                        // and then aligned with ShiftToNextStartOrFinish.
                        if (flattenedActivity.actualFinishR < Int32.MaxValue)
                        {
                            var periodStartDateFudge = schedule.periodStartDataDate;
                            // When the finished-in-future bit is set, periodStartDataDate stands
                            // in for the actual finish in the comparison below.
                            var actualFinishFudged = (activityFlags & WasFinishedInFutureFlag) != 0
                                ? periodStartDateFudge
                                : flattenedActivity.actualFinishR;
                            // For example, with a logical finish of 500 and a fudged actual finish
                            // of 480 the milestone lands on 500; with 450 and 480 it lands on 480.
                            if (logicalFinish < actualFinishFudged)
                                milestoneDate = actualFinishFudged;
                            else
                                milestoneDate = logicalFinish;
                        }
                        else
                            milestoneDate = processedCalendar.ShiftToNextStartOrFinish(logicalFinish < dataDate ? dataDate : logicalFinish);
                        logicalStartWithRetainedLogic = milestoneDate;
                        logicalFinishWithRetainedLogic = milestoneDate;
                    }
                    else if (logicalFinish >= 0)
                    {
                        // Only activities with an actual finish are clamped here.
                        // Started-but-unfinished and unstarted activities both go to
                        // ComputeBackwardImpulseWindow, which also receives
                        // wasPotentialIsShifting.
                        if (flattenedActivity.actualFinishR < Int32.MaxValue)
                        {
                            var periodStartDateFudge = schedule.periodStartDataDate;
                            var actualStartFudged = (activityFlags & WasStartedInFutureFlag) != 0
                                ? periodStartDateFudge
                                : flattenedActivity.actualStartR;
                            var actualFinishFudged = (activityFlags & WasFinishedInFutureFlag) != 0
                                ? periodStartDateFudge
                                : flattenedActivity.actualFinishR;

                            // The start can never be earlier than the fudged actual start.
                            logicalStartWithRetainedLogic = logicalStart < actualStartFudged
                                ? actualStartFudged
                                : logicalStart;

                            // The finish is first lifted to at least the logical start, then to at
                            // least the fudged actual finish. For example, logical start 100,
                            // logical finish 90 and actual finish 95 give a preliminary finish of
                            // 100 and a final finish of 100.
                            var preliminaryFinish = logicalStart < logicalFinish
                                ? logicalFinish
                                : logicalStart;
                            logicalFinishWithRetainedLogic = preliminaryFinish < actualFinishFudged
                                ? actualFinishFudged
                                : preliminaryFinish;
                        }
                        else
                            (logicalStartWithRetainedLogic, logicalFinishWithRetainedLogic) = ComputeBackwardImpulseWindow(dataDate, flattenedActivity, logicalStart, logicalFinish, processedCalendar, activityRemainingDuration, wasPotentialIsShifting, null);
                    }
                    else
                        (logicalStartWithRetainedLogic, logicalFinishWithRetainedLogic) = new SchedulePeriodWindow<a>(schedule, dataDate, logicalStart, flattenedActivity, processedCalendar, activityRemainingDuration, wasPotentialIsShifting).Invoke(null);

                    // Constraint handling runs only when the constrained bit is set in the flags
                    // byte. It replaces both retained-logic dates with the constraint-adjusted
                    // pair computed below.
                    if ((activityFlags & IsConstrainedFlag) != 0)
                    {
                        // Mandatory constraints are the only ones that also apply to activities
                        // that already have an actual start, and the only ones that reset the
                        // logical early dates to Int32.MinValue.
                        var isMandatoryConstraint = constraintType == ActivityConstraintType.MandatoryStart || constraintType == ActivityConstraintType.MandatoryFinish;

                        // Int32.MaxValue in actualStartR marks an activity with no actual start,
                        // so non-mandatory constraints apply only to unstarted activities.
                        if (flattenedActivity.actualStartR == Int32.MaxValue || isMandatoryConstraint)
                        {
                            int newLogicalStart;
                            int newLogicalFinish;
                            // The constraint date is stored above the three type bits in
                            // exists_activityConstraint, so each case strips the exists bit with
                            // Int32.MaxValue and shifts right by three.
                            switch (constraintType)
                            {
                                case ActivityConstraintType.MandatoryStart:
                                    {
                                        // For example, an existing constraint at date 100 of type
                                        // 2 is stored as Int32.MinValue | (100 << 3) | 2; masking
                                        // off the sign bit leaves 802, and shifting right by three
                                        // gives 100.
                                        var mandatoryStart = (flattenedActivity.exists_activityConstraint & Int32.MaxValue) >> 3;
                                        // A mandatory start is never placed before the data date,
                                        // so a past constraint date is replaced by dataDate.
                                        var d = mandatoryStart < dataDate ? dataDate : mandatoryStart;
                                        var workingStart = processedCalendar.ToWorkingTime(d);
                                        // The start alignment is chosen in this order:
                                        // ToRealTimeFinish if the activity was potentially
                                        // shifting after a backward impulse, otherwise
                                        // ShiftToNextStartOrFinish if the stable-on-finish-minutes
                                        // bit is set, otherwise ToRealTimeStart.
                                        var p = wasPotentialIsShifting
                                            ? processedCalendar.ToRealTimeFinish(workingStart)
                                            : (activityFlags & StableOnFinishMinutesFlag) != 0
                                                ? processedCalendar.ShiftToNextStartOrFinish(d)
                                                : processedCalendar.ToRealTimeStart(workingStart);
                                        // The finish adds the remaining duration to the
                                        // working-time value of the start before mapping back to
                                        // real time, so non-working time in the calendar is
                                        // skipped.
                                        var f = processedCalendar.ToRealTimeFinish(workingStart + activityRemainingDuration);
                                        newLogicalStart = p;
                                        // The finish is never earlier than the start, which
                                        // matters for zero-duration activities whose aligned start
                                        // can follow the aligned finish.
                                        newLogicalFinish = p < f ? f : p;
                                        break;
                                    }
                                case ActivityConstraintType.MandatoryFinish:
                                    {
                                        var mandatoryFinish = (flattenedActivity.exists_activityConstraint & Int32.MaxValue) >> 3;
                                        // A finish milestone uses the later of the constraint date
                                        // and the data date, aligned with
                                        // ShiftToNextStartOrFinish. Other activity types get their
                                        // window from DataDateWindow, built from the constraint
                                        // date and the remaining duration.
                                        if (activityType == ActivityType.FinishMilestone)
                                        {
                                            var p = processedCalendar.ShiftToNextStartOrFinish(mandatoryFinish < dataDate ? dataDate : mandatoryFinish);
                                            newLogicalStart = p;
                                            newLogicalFinish = p;
                                        }
                                        else
                                            (newLogicalStart, newLogicalFinish) = new DataDateWindow(dataDate, flattenedActivity, processedCalendar, activityRemainingDuration, wasPotentialIsShifting, mandatoryFinish).Invoke(null);
                                        break;
                                    }
                                case ActivityConstraintType.StartOnOrAfter:
                                    {
                                        var startOnOrAfter = (flattenedActivity.exists_activityConstraint & Int32.MaxValue) >> 3;
                                        // Start-on-or-after only moves the activity when the
                                        // constraint date is strictly later than the
                                        // retained-logic start; otherwise both dates stay as they
                                        // are.
                                        if (startOnOrAfter > logicalStartWithRetainedLogic)
                                        {
                                            // Even when the constraint date is later than the
                                            // retained start, it is still clamped up to the data
                                            // date before the start and finish are derived with
                                            // the same steps as a mandatory start.
                                            var d = startOnOrAfter < dataDate
                                                ? dataDate
                                                : startOnOrAfter;
                                            var workingStart = processedCalendar.ToWorkingTime(d);
                                            var p = wasPotentialIsShifting
                                                ? processedCalendar.ToRealTimeFinish(workingStart)
                                                : (activityFlags & StableOnFinishMinutesFlag) != 0
                                                    ? processedCalendar.ShiftToNextStartOrFinish(d)
                                                    : processedCalendar.ToRealTimeStart(workingStart);
                                            var f = processedCalendar.ToRealTimeFinish(workingStart + activityRemainingDuration);
                                            newLogicalStart = p;
                                            newLogicalFinish = p < f ? f : p;
                                        }
                                        else
                                            (newLogicalStart, newLogicalFinish) = (logicalStartWithRetainedLogic, logicalFinishWithRetainedLogic);
                                        break;
                                    }
                                case ActivityConstraintType.FinishOnOrAfter:
                                    {
                                        // Finish-on-or-after derives a start by stepping back the
                                        // remaining duration from the constraint date in working
                                        // time; the data date is not used in this case.
                                        var finishOnOrAfter = (flattenedActivity.exists_activityConstraint & Int32.MaxValue) >> 3;

                                        // Both the back-calculated start and the aligned finish
                                        // below come from this one working-time value.
                                        var workingFinish = processedCalendar.ToWorkingTime(finishOnOrAfter);

                                        int p;
                                        if (activityType == ActivityType.FinishMilestone)
                                        {
                                            // A finish milestone takes the constraint date itself,
                                            // aligned with ShiftToNextStartOrFinish.
                                            p = processedCalendar.ShiftToNextStartOrFinish(finishOnOrAfter);
                                        }
                                        else
                                        {
                                            // For example, a working-time finish of 1000 with a
                                            // remaining duration of 480 gives a working-time start
                                            // of 520.
                                            var e = workingFinish - activityRemainingDuration;
                                            // When the remaining duration is longer than the
                                            // working time before the constraint date, the start
                                            // is pinned to 0 instead of mapping a negative working
                                            // time.
                                            if (e < 0)
                                                p = 0;
                                            else if (wasPotentialIsShifting)
                                                p = processedCalendar.ToRealTimeFinish(e);
                                            else
                                                p = (activityFlags & StableOnFinishMinutesFlag) != 0
                                                    ? processedCalendar.ToRealTimeFinish(e)
                                                    : processedCalendar.ToRealTimeStart(e);
                                        }

                                        // The finish is the working-time constraint date mapped
                                        // back with ToRealTimeFinish.
                                        var f = processedCalendar.ToRealTimeFinish(workingFinish);
                                        // normalizedP is the later of the derived start and the
                                        // aligned finish; it is the candidate finish, while p
                                        // itself stays the candidate start.
                                        var normalizedP = p < f
                                            ? f
                                            : p;

                                        // The constraint takes effect only when the candidate
                                        // finish is strictly later than the retained-logic finish;
                                        // otherwise both retained dates are kept.
                                        if (normalizedP > logicalFinishWithRetainedLogic)
                                            (newLogicalStart, newLogicalFinish) = (p, normalizedP);
                                        else
                                            (newLogicalStart, newLogicalFinish) = (logicalStartWithRetainedLogic, logicalFinishWithRetainedLogic);
                                        break;
                                    }
                                // Other constraint types leave both retained-logic dates
                                // unchanged.
                                default:
                                    (newLogicalStart, newLogicalFinish) = (logicalStartWithRetainedLogic, logicalFinishWithRetainedLogic);
                                    break;
                            }

                            // For mandatory constraints the logical early start and finish in the
                            // output are overwritten with Int32.MinValue, which sets them apart
                            // from every real date.
                            if (isMandatoryConstraint)
                            {
                                actualLogicalEarlyStartsByActivityId.rawArrayUnsafe[flattenedActivity.id] = Int32.MinValue;
                                output.actLogicalEarlyFinishes.rawArrayUnsafe[flattenedActivity.id] = Int32.MinValue;
                                // A completed activity under a mandatory constraint ignores the
                                // constraint dates just computed and uses its fudged actual start
                                // and finish instead.
                                if (flattenedActivity.actualFinishR < Int32.MaxValue)
                                {
                                    var periodStartDateFudge = schedule.periodStartDataDate;
                                    var j = (activityFlags & WasStartedInFutureFlag) != 0
                                        ? periodStartDateFudge
                                        : flattenedActivity.actualStartR;
                                    var k = (activityFlags & WasFinishedInFutureFlag) != 0
                                        ? periodStartDateFudge
                                        : flattenedActivity.actualFinishR;
                                    (newLogicalStart, newLogicalFinish) = (j, k);
                                }
                            }
                            (logicalStartWithRetainedLogic, logicalFinishWithRetainedLogic) = (newLogicalStart, newLogicalFinish);
                        }
                    }

                    int newActualLogicalStart;
                    int newActualLogicalFinish;
                    // Shifting analysis runs only after a forward impulse. It fixes the final
                    // remaining dates, writes the activity's shifting status and flags, and folds
                    // its distances into the three minima. In every other mode the retained-logic
                    // dates are used as they are.
                    if (forwardPassIsAfterAForwardOne)
                    {
                        // Dangling means no actual finish and either no actual start or a zero
                        // entry in MinRemainingBeforeStall for the activity.
                        var isDANGLING = flattenedActivity.actualFinishR == Int32.MaxValue
                            && (flattenedActivity.actualStartR == Int32.MaxValue || volatileElementsByActivityId[flattenedActivity.id] == 0);
                        // Activities under a mandatory start or finish constraint skip both
                        // predecessor scans, so their shifting distances stay at Int32.MaxValue.
                        var isNotExempt = (activityFlags & IsConstrainedFlag) == 0
                            || constraintType != ActivityConstraintType.MandatoryStart && constraintType != ActivityConstraintType.MandatoryFinish;
                        // putativeIsShifting requires the retained start to sit exactly on the
                        // data date while the activity is dangling. Its value also seeds
                        // continuing, which is recomputed if alignment moves the start.
                        var putativeIsShifting = logicalStartWithRetainedLogic == dataDate && isDANGLING;
                        var continuing = putativeIsShifting;

                        // The three distances start at Int32.MaxValue and only shrink as
                        // predecessors are scanned. A zero distance is what later marks the
                        // activity's start or finish as shifting.
                        var minStableStartDistance = Int32.MaxValue;
                        var startShiftingDistance = Int32.MaxValue;
                        var finishShiftingDistance = Int32.MaxValue;
                        // The predecessor list is fetched once and reused by both the first scan
                        // and the recheck scan.
                        var predRelationships = Drarotro.Helpers.getActivityPredecessorRelationships<a>(schedule, flattenedActivity);
                        if (isNotExempt)
                        {
                            for (var j = 0; j < predRelationships.Length; j++)
                            {
                                var predRelationship = predRelationships[j];
                                var relBits = predRelationship.exists_ignored_hasLag_unused_isFinal_relType_id;
                                // Masking the top two bits and comparing with Int32.MinValue
                                // accepts only relationships whose exists bit is set and whose
                                // ignored bit is clear.
                                if ((relBits & RelationshipExistsAndIgnoredMask) == Int32.MinValue)
                                {
                                    var relatedActivityId = predRelationship.relatedId;
                                    var predActShiftingStatus = shiftingStatusesByActivityId.rawArrayUnsafe[relatedActivityId];
                                    // The relationship index addresses both the driving date
                                    // written earlier and the remaining lag of this relationship.
                                    var relIndex = relBits & RelationshipIdMask;
                                    var relDrivingDate = drivingDatesByRelIndex.rawArrayUnsafe[relIndex];

                                    var relatedActivity = schedule.activities.rawArrayUnsafe[relatedActivityId];
                                    var relatedActivityCalendar = schedule.calendars.rawArrayUnsafe[relatedActivity.calendarId];

                                    var relatedActivityType = (ActivityType)(relatedActivity.predsOffset_activityType & 0b111);
                                    // The two type bits sit at bits 25 and 26 of the relationship
                                    // word.
                                    var w = (RelationshipType)((relBits >> 25) & 0b11);
                                    // A milestone predecessor has only one date, so its
                                    // relationship is read against that date: a start milestone's
                                    // FS and FF become SS and SF, and a finish milestone's SS and
                                    // SF become FS and FF.
                                    var relationshipType = relatedActivityType switch
                                    {
                                        ActivityType.StartMilestone when w == RelationshipType.FS => RelationshipType.SS,
                                        ActivityType.StartMilestone when w == RelationshipType.FF => RelationshipType.SF,
                                        ActivityType.FinishMilestone when w == RelationshipType.SS => RelationshipType.FS,
                                        ActivityType.FinishMilestone when w == RelationshipType.SF => RelationshipType.FF,
                                        _ => w,
                                    };

                                    // Each relationship yields whether its lag condition holds,
                                    // the distance from its driving date to this activity's
                                    // retained-logic date, and the same distance measured from the
                                    // plain logical start. Int32.MaxValue stands for "cannot
                                    // drive".
                                    bool relConditionProceeds;
                                    int relDist;
                                    int relStableDist;
                                    switch (relationshipType)
                                    {
                                        case RelationshipType.FS:
                                            {
                                                // An FS predecessor whose finish-shifting bit is
                                                // clear cannot contribute, whatever its dates are.
                                                if ((predActShiftingStatus.ShiftingFlags & FinishIsShifting) == 0)
                                                    (relConditionProceeds, relDist, relStableDist) = (false, Int32.MaxValue, Int32.MaxValue);
                                                else if (relatedActivity.actualFinishR < Int32.MaxValue)
                                                {
                                                    // For a completed FS predecessor, a nonzero
                                                    // remaining lag is accounted for on the
                                                    // predecessor's calendar before the distance is
                                                    // measured.
                                                    var remainingLag = remainingLagsByRelId.rawArrayUnsafe[relIndex];
                                                    if (remainingLag != 0)
                                                    {
                                                        // lagOffset steps the driving date back by the
                                                        // remaining lag in working time, maps the result to
                                                        // real time, and subtracts the predecessor's
                                                        // remaining early finish from this pass. The lag
                                                        // condition holds only when this offset is exactly
                                                        // 0.
                                                        var lagOffset = relatedActivityCalendar.ToRealTimeStart(relatedActivityCalendar.ToWorkingTimeForPotentialNegative(relDrivingDate) - remainingLag)
                                                            - actualRemainingEarlyFinishesByActivityId.rawArrayUnsafe[relatedActivityId];
                                                        relConditionProceeds = lagOffset == 0;
                                                        // The distance adds lagOffset to the working minutes
                                                        // on the predecessor's calendar from the driving
                                                        // date to the retained start, so a nonzero offset
                                                        // keeps the distance from reaching zero at the same
                                                        // point.
                                                        relDist = lagOffset + relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relDrivingDate, logicalStartWithRetainedLogic);
                                                        // Int32.MinValue as the logical start means there is
                                                        // no stable start to measure, so the stable distance
                                                        // is left at Int32.MaxValue.
                                                        relStableDist = logicalStart == Int32.MinValue
                                                            ? Int32.MaxValue
                                                            : lagOffset + relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relDrivingDate, logicalStart);
                                                    }
                                                    else
                                                    {
                                                        // With no remaining lag the condition holds, and the
                                                        // distance is a plain real-time difference rather
                                                        // than a working-minute count. For example, a start
                                                        // of 600 and a driving date of 600 give 0.
                                                        relConditionProceeds = true;
                                                        relDist = logicalStartWithRetainedLogic - relDrivingDate;
                                                        relStableDist = logicalStart == Int32.MinValue ? Int32.MaxValue : logicalStart - relDrivingDate;
                                                    }
                                                }
                                                else
                                                {
                                                    // For an FS predecessor without an actual finish,
                                                    // the distance is counted in working minutes on the
                                                    // predecessor's calendar from the driving date to
                                                    // the retained start.
                                                    relConditionProceeds = true;
                                                    relDist = relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relDrivingDate, logicalStartWithRetainedLogic);
                                                    relStableDist = logicalStart == Int32.MinValue
                                                        ? Int32.MaxValue
                                                        : relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relDrivingDate, logicalStart);
                                                }
                                                break;
                                            }
                                        case RelationshipType.SS:
                                            {
                                                // When ignoreRetainedLogicForStartToStart is set, a
                                                // started SS predecessor never contributes.
                                                // Unstarted SS predecessors are still considered.
                                                if (schedule.ignoreRetainedLogicForStartToStart && relatedActivity.actualStartR < Int32.MaxValue)
                                                    (relConditionProceeds, relDist, relStableDist) = (false, Int32.MaxValue, Int32.MaxValue);
                                                else if (relatedActivity.actualStartR < Int32.MaxValue)
                                                {
                                                    // A started SS predecessor contributes only when its
                                                    // start-shifting bit is set, and it is measured
                                                    // against that predecessor's logical early start
                                                    // from the output rather than against the driving
                                                    // date.
                                                    if ((predActShiftingStatus.ShiftingFlags & StartIsShifting) != 0)
                                                    {
                                                        // The predecessor's logical early start may be
                                                        // Int32.MinValue when a mandatory constraint reset
                                                        // it in this pass; that value enters the arithmetic
                                                        // unchanged.
                                                        var predLogicalStart = actualLogicalEarlyStartsByActivityId.rawArrayUnsafe[relatedActivityId];
                                                        var remainingLag = remainingLagsByRelId.rawArrayUnsafe[relIndex];
                                                        if (remainingLag != 0)
                                                        {
                                                            var lagOffset = relatedActivityCalendar.ToRealTimeStart(relatedActivityCalendar.ToWorkingTimeForPotentialNegative(relDrivingDate) - remainingLag)
                                                                - predLogicalStart;
                                                            relConditionProceeds = lagOffset == 0;
                                                            relDist = lagOffset + relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relDrivingDate, logicalStartWithRetainedLogic);
                                                            relStableDist = logicalStart == Int32.MinValue
                                                                ? Int32.MaxValue
                                                                : lagOffset + relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relDrivingDate, logicalStart);
                                                        }
                                                        else
                                                        {
                                                            relConditionProceeds = true;
                                                            // For example, a retained start of 720 and a
                                                            // predecessor logical start of 720 give a distance
                                                            // of 0.
                                                            relDist = logicalStartWithRetainedLogic - predLogicalStart;
                                                            relStableDist = logicalStart == Int32.MinValue ? Int32.MaxValue : logicalStart - predLogicalStart;
                                                        }
                                                    }
                                                    else
                                                        (relConditionProceeds, relDist, relStableDist) = (false, Int32.MaxValue, Int32.MaxValue);
                                                }
                                                else if ((predActShiftingStatus.ShiftingFlags & PotentialStartIsShifting) != 0)
                                                {
                                                    // An unstarted SS predecessor contributes when its
                                                    // potential-start bit is set, measured in working
                                                    // minutes from the driving date.
                                                    relConditionProceeds = true;
                                                    relDist = relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relDrivingDate, logicalStartWithRetainedLogic);
                                                    relStableDist = logicalStart == Int32.MinValue
                                                        ? Int32.MaxValue
                                                        : relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relDrivingDate, logicalStart);
                                                }
                                                else
                                                    (relConditionProceeds, relDist, relStableDist) = (false, Int32.MaxValue, Int32.MaxValue);
                                                break;
                                            }
                                        case RelationshipType.FF:
                                            {
                                                // FF mirrors FS but is measured to this activity's
                                                // retained-logic finish. Finish-type relationships
                                                // never produce a stable distance, so their third
                                                // value is always Int32.MaxValue.
                                                if ((predActShiftingStatus.ShiftingFlags & FinishIsShifting) == 0)
                                                    (relConditionProceeds, relDist, relStableDist) = (false, Int32.MaxValue, Int32.MaxValue);
                                                else if (relatedActivity.actualFinishR < Int32.MaxValue)
                                                {
                                                    var remainingLag = remainingLagsByRelId.rawArrayUnsafe[relIndex];
                                                    if (remainingLag != 0)
                                                    {
                                                        var lagOffset = relatedActivityCalendar.ToRealTimeStart(relatedActivityCalendar.ToWorkingTimeForPotentialNegative(relDrivingDate) - remainingLag)
                                                            - actualRemainingEarlyFinishesByActivityId.rawArrayUnsafe[relatedActivityId];
                                                        (relConditionProceeds, relDist, relStableDist) = (lagOffset == 0, lagOffset + relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relDrivingDate, logicalFinishWithRetainedLogic), Int32.MaxValue);
                                                    }
                                                    else
                                                        (relConditionProceeds, relDist, relStableDist) = (true, logicalFinishWithRetainedLogic - relDrivingDate, Int32.MaxValue);
                                                }
                                                else
                                                    (relConditionProceeds, relDist, relStableDist) = (true, relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relDrivingDate, logicalFinishWithRetainedLogic), Int32.MaxValue);
                                                break;
                                            }
                                        default:
                                            {
                                                // Every other relationship type, SF included,
                                                // mirrors the SS rules but is measured to the
                                                // retained-logic finish. Unlike SS, it does not
                                                // consult ignoreRetainedLogicForStartToStart.
                                                if (relatedActivity.actualStartR < Int32.MaxValue)
                                                {
                                                    if ((predActShiftingStatus.ShiftingFlags & StartIsShifting) != 0)
                                                    {
                                                        var predLogicalStart = actualLogicalEarlyStartsByActivityId.rawArrayUnsafe[relatedActivityId];
                                                        var remainingLag = remainingLagsByRelId.rawArrayUnsafe[relIndex];
                                                        if (remainingLag != 0)
                                                        {
                                                            var lagOffset = relatedActivityCalendar.ToRealTimeStart(relatedActivityCalendar.ToWorkingTimeForPotentialNegative(relDrivingDate) - remainingLag)
                                                                - predLogicalStart;
                                                            (relConditionProceeds, relDist, relStableDist) = (lagOffset == 0, lagOffset + relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relDrivingDate, logicalFinishWithRetainedLogic), Int32.MaxValue);
                                                        }
                                                        else
                                                            (relConditionProceeds, relDist, relStableDist) = (true, logicalFinishWithRetainedLogic - predLogicalStart, Int32.MaxValue);
                                                    }
                                                    else
                                                        (relConditionProceeds, relDist, relStableDist) = (false, Int32.MaxValue, Int32.MaxValue);
                                                }
                                                else if ((predActShiftingStatus.ShiftingFlags & PotentialStartIsShifting) != 0)
                                                    (relConditionProceeds, relDist, relStableDist) = (true, relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relDrivingDate, logicalFinishWithRetainedLogic), Int32.MaxValue);
                                                else
                                                    (relConditionProceeds, relDist, relStableDist) = (false, Int32.MaxValue, Int32.MaxValue);
                                                break;
                                            }
                                    }

                                    // Only relationships that carry the has-lag bit and whose lag
                                    // condition held feed the jump minima. A positive remaining
                                    // lag feeds the finish-jump minimum and a negative one feeds
                                    // the start-jump minimum, each using the predecessor
                                    // calendar's distance from the driving date to its next
                                    // non-working period.
                                    if ((relBits & RelationshipHasLagFlag) != 0 && relConditionProceeds)
                                    {
                                        var remainingLag = remainingLagsByRelId.rawArrayUnsafe[relIndex];
                                        if (remainingLag != 0)
                                        {
                                            if (remainingLag > 0)
                                            {
                                                var a1 = minFinishJump;
                                                var b1 = relatedActivityCalendar.GetRealTimeDistanceToNextNonworkingPeriod(relDrivingDate);
                                                minFinishJump = a1 < b1 ? a1 : b1;
                                            }
                                            else
                                            {
                                                var a1 = minStartJump;
                                                var b1 = relatedActivityCalendar.GetRealTimeDistanceToNextNonworkingPeriodForPotentialNegative(relDrivingDate);
                                                minStartJump = a1 < b1 ? a1 : b1;
                                            }
                                        }
                                    }
                                    // FS and SS distances tighten the start distance and the
                                    // stable start distance; FF and all other types tighten the
                                    // finish distance.
                                    switch (relationshipType)
                                    {
                                        case RelationshipType.FS:
                                        case RelationshipType.SS:
                                            startShiftingDistance = startShiftingDistance < relDist ? startShiftingDistance : relDist;
                                            minStableStartDistance = minStableStartDistance < relStableDist ? minStableStartDistance : relStableDist;
                                            break;
                                        default:
                                            finishShiftingDistance = finishShiftingDistance < relDist ? finishShiftingDistance : relDist;
                                            break;
                                    }
                                }
                            }
                        }

                        // This records whether the scan before any re-alignment already found a
                        // zero distance; the unmovable test below depends on it.
                        var firstPassDistanceIsZero = startShiftingDistance == 0 || finishShiftingDistance == 0;

                        // Re-alignment applies only to activities without an actual finish that
                        // are either driven at zero distance or still continuing from the data
                        // date.
                        if (flattenedActivity.actualFinishR == Int32.MaxValue
                            && (startShiftingDistance == 0 || finishShiftingDistance == 0 || continuing))
                        {
                            // The finish is aligned by mapping it into working time and back with
                            // ToRealTimeStart.
                            var alignedFinish = processedCalendar.ToRealTimeStart(processedCalendar.ToWorkingTimeUnsafe(logicalFinishWithRetainedLogic));
                            // A finish milestone takes the aligned finish for both its dates.
                            if (activityType == ActivityType.FinishMilestone)
                                (newActualLogicalStart, newActualLogicalFinish) = (alignedFinish, alignedFinish);
                            else if ((activityFlags & StableOnFinishMinutesFlag) != 0)
                            {
                                // The stable-on-finish-minutes bit is cleared by masking it out of
                                // the flags byte, and a switchback carrying the data date and
                                // activity id is recorded in switchbacksCache.
                                flattenedActivity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt =
                                    (byte)(flattenedActivity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & ~StableOnFinishMinutesFlag);
                                // With that bit set, the start is aligned the same way as the
                                // finish; otherwise only the finish is aligned and the start is
                                // left as it is.
                                switchbacksCache.Add(new StableOnFinishMinuteSwitchback(dataDate, flattenedActivity.id));
                                (newActualLogicalStart, newActualLogicalFinish) = (processedCalendar.ToRealTimeStart(processedCalendar.ToWorkingTimeUnsafe(logicalStartWithRetainedLogic)), alignedFinish);
                            }
                            else
                                (newActualLogicalStart, newActualLogicalFinish) = (logicalStartWithRetainedLogic, alignedFinish);
                        }
                        else
                            (newActualLogicalStart, newActualLogicalFinish) = (logicalStartWithRetainedLogic, logicalFinishWithRetainedLogic);

                        // Alignment that moved a date means distances measured against the old
                        // date no longer apply, so the moved side is measured again.
                        var drivesStart = newActualLogicalStart != logicalStartWithRetainedLogic;
                        var drivesFinish = newActualLogicalFinish != logicalFinishWithRetainedLogic;
                        
                        if (drivesFinish || drivesStart)
                        {
                            // continuing is recomputed from the aligned start, so an activity
                            // whose start moved off the data date stops continuing.
                            continuing = newActualLogicalStart == dataDate && isDANGLING;
                            if (drivesStart)
                                startShiftingDistance = Int32.MaxValue;
                            if (drivesFinish)
                                finishShiftingDistance = Int32.MaxValue;
                            // The recheck scan runs only for non-exempt activities, matching the
                            // first scan. It measures only the sides that moved, except that
                            // milestones always recheck both sides.
                            if (isNotExempt)
                            {
                                var isMilestone = activityType is ActivityType.StartMilestone or ActivityType.FinishMilestone;
                                var (recheckStart, recheckFinish) = isMilestone ? (true, true) : (drivesStart, drivesFinish);

                                // The recheck scan repeats the same acceptance test and milestone
                                // remapping as the first scan. It leaves the stable start
                                // distance, the lag condition and the jump minima unchanged.
                                for (var j = 0; j < predRelationships.Length; j++)
                                {
                                    var predRelationship = predRelationships[j];
                                    var relBits = predRelationship.exists_ignored_hasLag_unused_isFinal_relType_id;
                                    if ((relBits & RelationshipExistsAndIgnoredMask) == Int32.MinValue)
                                    {
                                        var relatedActivityId = predRelationship.relatedId;
                                        var relatedActivity = schedule.activities.rawArrayUnsafe[relatedActivityId];
                                        var relatedActivityType = (ActivityType)(relatedActivity.predsOffset_activityType & 0b111);
                                        var relIndex = relBits & RelationshipIdMask;

                                        var w7 = (RelationshipType)((relBits >> 25) & 0b11);
                                        switch (relatedActivityType switch
                                        {
                                            ActivityType.StartMilestone when w7 == RelationshipType.FS => RelationshipType.SS,
                                            ActivityType.StartMilestone when w7 == RelationshipType.FF => RelationshipType.SF,
                                            ActivityType.FinishMilestone when w7 == RelationshipType.SS => RelationshipType.FS,
                                            ActivityType.FinishMilestone when w7 == RelationshipType.SF => RelationshipType.FF,
                                            _ => w7,
                                        })
                                        {
                                            // The FS recheck follows the first-scan FS rules but
                                            // measures to the aligned start.
                                            case RelationshipType.FS:
                                                if (recheckStart)
                                                {
                                                    var relatedActivityCalendar = schedule.calendars.rawArrayUnsafe[relatedActivity.calendarId];
                                                    var relatedActivityDrivingDate = drivingDatesByRelIndex.rawArrayUnsafe[relIndex];
                                                    var relatedActShiftingStatus = shiftingStatusesByActivityId.rawArrayUnsafe[relatedActivityId];
                                                    int newDistBetween;
                                                    if ((relatedActShiftingStatus.ShiftingFlags & FinishIsShifting) == 0)
                                                        newDistBetween = Int32.MaxValue;
                                                    else if (relatedActivity.actualFinishR < Int32.MaxValue)
                                                    {
                                                        var remainingLag = remainingLagsByRelId.rawArrayUnsafe[relIndex];
                                                        newDistBetween = remainingLag != 0
                                                            ? relatedActivityCalendar.ToRealTimeStart(relatedActivityCalendar.ToWorkingTimeForPotentialNegative(relatedActivityDrivingDate) - remainingLag)
                                                                - actualRemainingEarlyFinishesByActivityId.rawArrayUnsafe[relatedActivityId]
                                                                + relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relatedActivityDrivingDate, newActualLogicalStart)
                                                            : newActualLogicalStart - relatedActivityDrivingDate;
                                                    }
                                                    else
                                                        newDistBetween = relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relatedActivityDrivingDate, newActualLogicalStart);
                                                    startShiftingDistance = startShiftingDistance < newDistBetween ? startShiftingDistance : newDistBetween;
                                                }
                                                break;
                                            // Here ignoreRetainedLogicForStartToStart is folded
                                            // into the started-predecessor branch; the effect
                                            // matches the first scan, because a started
                                            // predecessor with the flag set yields Int32.MaxValue.
                                            case RelationshipType.SS:
                                                if (recheckStart)
                                                {
                                                    var relatedActivityCalendar = schedule.calendars.rawArrayUnsafe[relatedActivity.calendarId];
                                                    var relatedActivityDrivingDate = drivingDatesByRelIndex.rawArrayUnsafe[relIndex];
                                                    var relatedActShiftingStatus = shiftingStatusesByActivityId.rawArrayUnsafe[relatedActivityId];
                                                    int newDistBetween;
                                                    if (relatedActivity.actualStartR < Int32.MaxValue)
                                                    {
                                                        if ((relatedActShiftingStatus.ShiftingFlags & StartIsShifting) != 0 && !schedule.ignoreRetainedLogicForStartToStart)
                                                        {
                                                            var predLogicalStart = actualLogicalEarlyStartsByActivityId.rawArrayUnsafe[relatedActivityId];
                                                            var remainingLag = remainingLagsByRelId.rawArrayUnsafe[relIndex];
                                                            newDistBetween = remainingLag != 0
                                                                ? relatedActivityCalendar.ToRealTimeStart(relatedActivityCalendar.ToWorkingTimeForPotentialNegative(relatedActivityDrivingDate) - remainingLag)
                                                                    - predLogicalStart
                                                                    + relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relatedActivityDrivingDate, newActualLogicalStart)
                                                                : newActualLogicalStart - predLogicalStart;
                                                        }
                                                        else
                                                            newDistBetween = Int32.MaxValue;
                                                    }
                                                    else if ((relatedActShiftingStatus.ShiftingFlags & PotentialStartIsShifting) != 0)
                                                        newDistBetween = relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relatedActivityDrivingDate, newActualLogicalStart);
                                                    else
                                                        newDistBetween = Int32.MaxValue;
                                                    startShiftingDistance = startShiftingDistance < newDistBetween ? startShiftingDistance : newDistBetween;
                                                }
                                                break;
                                            // The FF recheck follows the first-scan FF rules but
                                            // measures to the aligned finish.
                                            case RelationshipType.FF:
                                                if (recheckFinish)
                                                {
                                                    var relatedActivityCalendar = schedule.calendars.rawArrayUnsafe[relatedActivity.calendarId];
                                                    var relatedActivityDrivingDate = drivingDatesByRelIndex.rawArrayUnsafe[relIndex];
                                                    var relatedActShiftingStatus = shiftingStatusesByActivityId.rawArrayUnsafe[relatedActivityId];
                                                    int newDistBetween;
                                                    if ((relatedActShiftingStatus.ShiftingFlags & FinishIsShifting) == 0)
                                                        newDistBetween = Int32.MaxValue;
                                                    else if (relatedActivity.actualFinishR < Int32.MaxValue)
                                                    {
                                                        var remainingLag = remainingLagsByRelId.rawArrayUnsafe[relIndex];
                                                        newDistBetween = remainingLag != 0
                                                            ? relatedActivityCalendar.ToRealTimeStart(relatedActivityCalendar.ToWorkingTimeForPotentialNegative(relatedActivityDrivingDate) - remainingLag)
                                                                - actualRemainingEarlyFinishesByActivityId.rawArrayUnsafe[relatedActivityId]
                                                                + relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relatedActivityDrivingDate, newActualLogicalFinish)
                                                            : newActualLogicalFinish - relatedActivityDrivingDate;
                                                    }
                                                    else
                                                        newDistBetween = relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relatedActivityDrivingDate, newActualLogicalFinish);
                                                    finishShiftingDistance = finishShiftingDistance < newDistBetween ? finishShiftingDistance : newDistBetween;
                                                }
                                                break;
                                            // All other types are rechecked against the aligned
                                            // finish using the SS-style rules of the first scan.
                                            default:
                                                if (recheckFinish)
                                                {
                                                    var relatedActivityCalendar = schedule.calendars.rawArrayUnsafe[relatedActivity.calendarId];
                                                    var relatedActivityDrivingDate = drivingDatesByRelIndex.rawArrayUnsafe[relIndex];
                                                    var relatedActShiftingStatus = shiftingStatusesByActivityId.rawArrayUnsafe[relatedActivityId];
                                                    int newDistBetween;
                                                    if (relatedActivity.actualStartR < Int32.MaxValue)
                                                    {
                                                        if ((relatedActShiftingStatus.ShiftingFlags & StartIsShifting) != 0)
                                                        {
                                                            var predLogicalStart = actualLogicalEarlyStartsByActivityId.rawArrayUnsafe[relatedActivityId];
                                                            var remainingLag = remainingLagsByRelId.rawArrayUnsafe[relIndex];
                                                            newDistBetween = remainingLag != 0
                                                                ? relatedActivityCalendar.ToRealTimeStart(relatedActivityCalendar.ToWorkingTimeForPotentialNegative(relatedActivityDrivingDate) - remainingLag)
                                                                    - predLogicalStart
                                                                    + relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relatedActivityDrivingDate, newActualLogicalFinish)
                                                                : newActualLogicalFinish - predLogicalStart;
                                                        }
                                                        else
                                                            newDistBetween = Int32.MaxValue;
                                                    }
                                                    else if ((relatedActShiftingStatus.ShiftingFlags & PotentialStartIsShifting) != 0)
                                                        newDistBetween = relatedActivityCalendar.GetWorkingMinutesBetweenForPotentialNegativeStart(relatedActivityDrivingDate, newActualLogicalFinish);
                                                    else
                                                        newDistBetween = Int32.MaxValue;
                                                    finishShiftingDistance = finishShiftingDistance < newDistBetween ? finishShiftingDistance : newDistBetween;
                                                }
                                                break;
                                        }
                                    }
                                }

                                // A milestone has a single date, so both distances take the
                                // smaller of the two. For example, a start distance of 0 and a
                                // finish distance of 60 both become 0.
                                if (isMilestone)
                                {
                                    var minDistance = startShiftingDistance < finishShiftingDistance ? startShiftingDistance : finishShiftingDistance;
                                    startShiftingDistance = minDistance;
                                    finishShiftingDistance = minDistance;
                                }
                            }
                        }

                        // distanceIsZero reflects the distances after any recheck, while
                        // firstPassDistanceIsZero keeps the result from before re-alignment.
                        var distanceIsZero = startShiftingDistance == 0 || finishShiftingDistance == 0;
                        bool isUnmovable;
                        // An activity is unmovable outright when both its start and finish sit on
                        // the data date while dangling and no predecessor was at zero distance in
                        // the first scan.
                        if (logicalFinishWithRetainedLogic == dataDate && putativeIsShifting && !firstPassDistanceIsZero)
                            isUnmovable = true;
                        else if (continuing && !distanceIsZero && !firstPassDistanceIsZero)
                        {
                            // A continuing activity that no predecessor drives is unmovable only
                            // if its finish, wrapped as an InstantWithStability, compares less
                            // than or equal to the late finish from the previous pass, using F#
                            // generic comparison.
                            var candidateStableFinish = InstantWithStability.CreateNoMaxValueStable(logicalFinishWithRetainedLogic);
                            isUnmovable = LanguagePrimitives.HashCompare.GenericLessOrEqualIntrinsic(candidateStableFinish, prevActLateFinishes.rawArrayUnsafe[flattenedActivity.id]);
                        }
                        else
                            isUnmovable = false;

                        // The overall shifting distance is the smaller of the start and finish
                        // distances; a continuing activity counts as potentially shifting even at
                        // a nonzero distance.
                        var shiftingDistance = startShiftingDistance < finishShiftingDistance ? startShiftingDistance : finishShiftingDistance;
                        var potentialIsShifting = shiftingDistance == 0 || continuing;

                        bool startIsShifting;
                        bool finishIsShifting;
                        // Completed non-milestone activities get separate start and finish flags.
                        // Every other activity gets both flags equal to potentialIsShifting.
                        if (flattenedActivity.actualFinishR < Int32.MaxValue
                            && !(activityType is ActivityType.StartMilestone or ActivityType.FinishMilestone))
                        {
                            startIsShifting = startShiftingDistance == 0;
                            // A zero-length completed activity whose start is shifting also has
                            // its finish marked as shifting, even when the finish distance is
                            // nonzero.
                            finishIsShifting = finishShiftingDistance == 0
                                || startIsShifting && newActualLogicalStart == newActualLogicalFinish;
                        }
                        else
                            (startIsShifting, finishIsShifting) = (potentialIsShifting, potentialIsShifting);

                        // stableStartIsShifting is true only when some FS or SS relationship
                        // measured zero from the plain logical start.
                        var stableStartIsShifting = minStableStartDistance == 0;
                        // The three per-activity writes are read back by successors later in this
                        // loop and by later passes, so they must happen before the loop moves on.
                        volatileElementIsUnmovableByActivityId.rawArrayUnsafe[flattenedActivity.id] = isUnmovable;
                        shiftingStatusesByActivityId.rawArrayUnsafe[flattenedActivity.id] = new ActShiftingStatus(startIsShifting, finishIsShifting, stableStartIsShifting);
                        shiftingDistanceIsZeroByActivityId.rawArrayUnsafe[flattenedActivity.id] = shiftingDistance == 0;

                        // Zero distances are replaced by Int32.MaxValue before taking the minimum,
                        // so an activity already shifting does not force the next-change minimum
                        // to 0. For example, a shifting distance of 0 and a stable distance of 30
                        // give 30.
                        var cappedShiftingDistance = shiftingDistance == 0 ? Int32.MaxValue : shiftingDistance;
                        var cappedStableStartDistance = minStableStartDistance == 0 ? Int32.MaxValue : minStableStartDistance;
                        var minChange = cappedShiftingDistance < cappedStableStartDistance ? cappedShiftingDistance : cappedStableStartDistance;
                        minPotentialIsShiftingChange = minPotentialIsShiftingChange < minChange ? minPotentialIsShiftingChange : minChange;

                        // For a started activity whose stable start is shifting, the distance from
                        // its logical start to the calendar's next non-working period also caps
                        // the next-change minimum, but only when that distance is positive.
                        if (stableStartIsShifting && flattenedActivity.actualStartR < Int32.MaxValue)
                        {
                            var distanceToNonworking = processedCalendar.GetRealTimeDistanceToNextNonworkingPeriod(logicalStart);
                            if (distanceToNonworking > 0)
                                minPotentialIsShiftingChange = minPotentialIsShiftingChange < distanceToNonworking ? minPotentialIsShiftingChange : distanceToNonworking;
                        }

                        // Potentially shifting activities without an actual finish add their own
                        // calendar's distance to the next non-working period: start milestones
                        // from the start, finish milestones from the finish, and other types from
                        // both.
                        if (potentialIsShifting && !(flattenedActivity.actualFinishR < Int32.MaxValue))
                        {
                            switch (activityType)
                            {
                                case ActivityType.StartMilestone:
                                    {
                                        var k = processedCalendar.GetRealTimeDistanceToNextNonworkingPeriod(newActualLogicalStart);
                                        minStartJump = minStartJump < k ? minStartJump : k;
                                        break;
                                    }
                                case ActivityType.FinishMilestone:
                                    {
                                        var k = processedCalendar.GetRealTimeDistanceToNextNonworkingPeriod(newActualLogicalFinish);
                                        minFinishJump = minFinishJump < k ? minFinishJump : k;
                                        break;
                                    }
                                default:
                                    {
                                        var k1 = processedCalendar.GetRealTimeDistanceToNextNonworkingPeriod(newActualLogicalStart);
                                        minStartJump = minStartJump < k1 ? minStartJump : k1;
                                        var k2 = processedCalendar.GetRealTimeDistanceToNextNonworkingPeriod(newActualLogicalFinish);
                                        minFinishJump = minFinishJump < k2 ? minFinishJump : k2;
                                        break;
                                    }
                            }
                        }
                    }
                    else
                        (newActualLogicalStart, newActualLogicalFinish) = (logicalStartWithRetainedLogic, logicalFinishWithRetainedLogic);

                    // Both remaining early dates are written for every existing activity in every
                    // mode; successors later in this pass read them, for example the remaining
                    // early finish used in lagOffset.
                    actualRemainingEarlyStartsByActivityId.rawArrayUnsafe[flattenedActivity.id] = newActualLogicalStart;
                    actualRemainingEarlyFinishesByActivityId.rawArrayUnsafe[flattenedActivity.id] = newActualLogicalFinish;

                    // Status follows the actual dates: an actual finish means Complete, otherwise
                    // an actual start means Ongoing, and neither means NotStarted.
                    if (flattenedActivity.actualFinishR < Int32.MaxValue)
                    {
                        actualStatusesByActivityId.rawArrayUnsafe[flattenedActivity.id] = ActivityStatus.Complete;
                        var y1 = maxActualFinish;
                        var y2 = flattenedActivity.actualFinishR;
                        // Completed activities feed only the maximum actual finish.
                        maxActualFinish = y1 < y2 ? y2 : y1;
                    }
                    else
                    {
                        actualStatusesByActivityId.rawArrayUnsafe[flattenedActivity.id] = flattenedActivity.actualStartR < Int32.MaxValue
                            ? ActivityStatus.Ongoing
                            : ActivityStatus.NotStarted;
                        // Ongoing and not-started activities feed only the maximum remaining
                        // finish, taken from the final remaining early finish.
                        var y1 = maxRemainingFinish;
                        var y2 = newActualLogicalFinish;
                        maxRemainingFinish = y1 < y2 ? y2 : y1;
                    }
                }
            }
            
            var forwardPassOutput = output;
            // The project finish prefers the latest remaining finish of any incomplete activity,
            // then the latest actual finish, then the data date. For example, remaining finishes
            // of 900 and 1200 with an actual finish of 1500 give 1200.
            if (maxRemainingFinish != Int32.MinValue)
                forwardPassOutput.projectFinish = maxRemainingFinish;
            else if (maxActualFinish != Int32.MinValue)
                forwardPassOutput.projectFinish = maxActualFinish;
            else
                forwardPassOutput.projectFinish = dataDate;
            
            // When ALAP finalization is skipped, postALAPProjectFinish simply equals
            // projectFinish, so callers can read it in either mode.
            if (finalizeALAPs)
                doALAPFinalizationSDARetainedLogic<a>(schedule, forwardPassIsAfterAForwardOne, potentialIsShiftingActivityIds, buffers, output);
            else
                output.postALAPProjectFinish = output.projectFinish;
            
            // The three minima are published only after a forward impulse. After other impulses
            // the previous values in impulseData stay as they were.
            if (forwardPassIsAfterAForwardOne)
            {
                impulseData.minUntilNextPotentialIsShiftingChange = minPotentialIsShiftingChange;
                impulseData.minUntilNextStartJump = minStartJump;
                impulseData.minUntilNextFinishJump = minFinishJump;
            }
        }
    }
}
