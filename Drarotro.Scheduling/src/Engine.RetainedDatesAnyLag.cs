/*
 * Computes an activity's logical early start and finish for a forward pass under retained logic
 * with lags on any lag calendar, and also resets and derives per-activity backward-pass results.
 * The forward step walks the activity's predecessor relationships, works out a driving date and a
 * retained flag for each, stores both per relationship, and folds them into a start-side and a
 * finish-side maximum. It reads each predecessor's remaining early dates, logical early start and
 * retained-ancestor flags from the same ForwardPassOutput, so every predecessor must be computed
 * first. It then writes this activity's own entries for its successors to read.
 */
using System;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

namespace Drarotro.Scheduling
{
    public static partial class Engine
    {
        /// <summary>
        /// Returns (logicalStart, logicalFinish) and stores the same pair in output. Either value
        /// stays int.MinValue when nothing drives that side; for example, an activity with no
        /// predecessors, no external early start and no suspension gets (MinValue, MinValue).
        /// </summary>
        internal static System.ValueTuple<int, int> computeLogicalDatesSDARetainedLogicNonstandardLagCalendar<a>(Engine.Impulse impulse, UtilFs.Collections.TypedIndexArray<Engine.ActShiftingStatus> actImpulse, ScheduleInputs<a> schedule, ActivityInputs activity, ForwardPassOutput output)
        {
            // Running maximum of driving dates from FS and SS links plus the external early start
            // and resume date. int.MinValue means nothing has driven the start side yet.
            int batchActivityDate = int.MinValue;
            // Running maximum of driving dates from FF and SF links, which constrain the finish
            // side.
            int batchFlagDate = int.MinValue;
            bool batchHasRetainedDrivingDate = false;
            bool batchDrivingDateIsRetained = false;
            int inputDataDate = output.inputDataDate;
            UtilFs.Collections.TypedIndexArray<int> remLags = schedule.remLags;
            UtilFs.Collections.TypedIndexArray<int> actDriverDates = output.relDrivingDates;
            UtilFs.Collections.TypedIndexArray<ActivityRetainedAncestorFlags> actRetainedAncestorFlags = output.actRetainedAncestorFlags;
            UtilFs.Collections.TypedIndexArray<bool> relDrivingDateIsRetained = output.relDrivingDateIsActive;
            UtilFs.Collections.TypedIndexArray<int> actLogicalEarlyStarts = output.actLogicalEarlyStarts;
            // The upper bits of predsOffset_activityType hold this activity's first index into
            // predecessorRelationships, and the low three bits hold its type. A negative offset
            // means the activity has no predecessors, so the loop never runs.
            bool morePredecessors = activity.predsOffset_activityType >> 3 >= 0;
            int relIndex = activity.predsOffset_activityType >> 3;
            while (morePredecessors)
            {
                RelationshipInputs relationship = schedule.predecessorRelationships.rawArrayUnsafe[relIndex];
                int relFlags = relationship.exists_ignored_hasLag_unused_isFinal_relType_id;
                // The low 25 bits of the packed word are the relationship id, which indexes every
                // per-relationship array used below.
                int relId = relFlags & 33554431;
                // The relationship counts only when the top two bits are exactly 1 then 0. Any
                // other combination clears its stored driving date and retained flag, and the
                // relationship adds nothing to either batch.
                if ((relFlags & -1073741824) != int.MinValue)
                {
                    actDriverDates.rawArrayUnsafe[relId] = int.MinValue;
                    relDrivingDateIsRetained.rawArrayUnsafe[relId] = false;
                }
                else
                {
                    int relatedId = relationship.relatedId;
                    ActivityInputs predecessor = schedule.activities.rawArrayUnsafe[relatedId];
                    ActivityType predecessorType = (ActivityType)(predecessor.predsOffset_activityType & 7);
                    // Bits 25 and 26 hold the declared relationship type.
                    RelationshipType declaredType = (RelationshipType)(relFlags >> 25 & 3);
                    RelationshipType relType = declaredType;
                    // A milestone has only one meaningful end, so a link to the missing end is
                    // redirected. For a start-milestone predecessor, FS becomes SS and FF becomes
                    // SF. For a finish milestone, SS becomes FS and SF becomes FF. The batching
                    // below uses this remapped type.
                    if (predecessorType == ActivityType.StartMilestone)
                    {
                        if (declaredType == RelationshipType.Finish_to_Start)
                        {
                            relType = RelationshipType.Start_to_Start;
                        }
                        else if (declaredType == RelationshipType.Finish_to_Finish)
                        {
                            relType = RelationshipType.Start_to_Finish;
                        }
                    }
                    else if (predecessorType == ActivityType.FinishMilestone)
                    {
                        if (declaredType == RelationshipType.Start_to_Start)
                        {
                            relType = RelationshipType.Finish_to_Start;
                        }
                        else if (declaredType == RelationshipType.Start_to_Finish)
                        {
                            relType = RelationshipType.Finish_to_Finish;
                        }
                    }

                    bool hasLag = (relFlags & 536870912) != 0;
                    bool predecessorStarted = predecessor.actualStartR < int.MaxValue;
                    bool predecessorFinished = predecessor.actualFinishR < int.MaxValue;
                    bool activityFinished = activity.actualFinishR < int.MaxValue;
                    int predecessorFlags = predecessor.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt;
                    // When the predecessor's flag 8 is set, its actual start is read as the
                    // period-start data date. Flag 16 does the same for its actual finish.
                    int predecessorActualStart = (predecessorFlags & 8) != 0 ? schedule.periodStartDataDate : predecessor.actualStartR;
                    int predecessorActualFinish = (predecessorFlags & 16) != 0 ? schedule.periodStartDataDate : predecessor.actualFinishR;

                    int drivingDate;
                    bool isRetained;
                    // Finish-driven links start from the predecessor's remaining early finish. The
                    // remaining lag applies to that date, while the full lag in schedule.lags
                    // applies to actual dates.
                    if (relType == RelationshipType.Finish_to_Start || relType == RelationshipType.Finish_to_Finish)
                    {
                        int remEarlyFinish = output.actRemEarlyFinishes.rawArrayUnsafe[relatedId];
                        if (hasLag)
                        {
                            Calendars.ProcessedCalendar calendar = getLagCalendar(predecessor.calendarId);
                            int lagged = applyImpulseLag(remEarlyFinish, remLags.rawArrayUnsafe[relId], calendar, relatedId, 2);
                            // An unfinished predecessor always marks the link as retained.
                            if (!predecessorFinished)
                            {
                                drivingDate = lagged;
                                isRetained = true;
                            }
                            else
                            {
                                // For an unfinished successor, the date becomes the later of the
                                // two lagged dates. For example, a remaining-based 120 against an
                                // actual-based 80 plus 30, which is 110, keeps 120. A finished
                                // successor keeps the remaining-based date.
                                if (!activityFinished)
                                {
                                    int fromActual = applyLag(predecessorActualFinish, schedule.lags.rawArrayUnsafe[relId], calendar);
                                    if (!(fromActual < lagged))
                                    {
                                        lagged = fromActual;
                                    }
                                }
                                drivingDate = lagged;
                                // A finished predecessor still counts as retained if the lag
                                // reaches past the data date, or if its own finish side was marked
                                // retained through its ancestors.
                                isRetained = lagged > inputDataDate || actRetainedAncestorFlags.rawArrayUnsafe[relatedId].HasRetainedFinishPred;
                            }
                        }
                        else
                        {
                            drivingDate = remEarlyFinish;
                            isRetained = !predecessorFinished || actRetainedAncestorFlags.rawArrayUnsafe[relatedId].HasRetainedFinishPred;
                        }
                    }
                    else if (relType == RelationshipType.Start_to_Start && schedule.ignoreRetainedLogicForStartToStart && predecessorStarted)
                    {
                        if (hasLag)
                        {
                            int lag = schedule.lags.rawArrayUnsafe[relId];
                            Calendars.ProcessedCalendar calendar = getLagCalendar(predecessor.calendarId);
                            drivingDate = applyLag(predecessorActualStart, lag, calendar);
                            isRetained = drivingDate > inputDataDate;
                        }
                        else
                        {
                            drivingDate = predecessorActualStart;
                            // Without a lag, an actual start can lie no later than the data date
                            // in this branch's view, so it is never retained.
                            isRetained = false;
                        }
                    }
                    else
                    {
                        // The SS links not caught above, and every SF link, are driven from the
                        // predecessor's start side.
                        int remEarlyStart = output.actRemEarlyStarts.rawArrayUnsafe[relatedId];
                        if (hasLag)
                        {
                            int remLag = remLags.rawArrayUnsafe[relId];
                            Calendars.ProcessedCalendar calendar = getLagCalendar(predecessor.calendarId);
                            // For an in-progress predecessor, the date is the later of actual
                            // start plus the full lag and logical early start plus the remaining
                            // lag. A MinValue logical start is passed through unshifted so it
                            // loses the comparison.
                            if (predecessorStarted && !predecessorFinished)
                            {
                                int logicalEarlyStart = actLogicalEarlyStarts.rawArrayUnsafe[relatedId];
                                int fromActual = applyLag(predecessorActualStart, schedule.lags.rawArrayUnsafe[relId], calendar);
                                int fromLogical = logicalEarlyStart == int.MinValue
                                    ? int.MinValue
                                    : applyImpulseLag(logicalEarlyStart, remLag, calendar, relatedId, 1);
                                drivingDate = fromActual < fromLogical ? fromLogical : fromActual;
                                isRetained = drivingDate > inputDataDate || actRetainedAncestorFlags.rawArrayUnsafe[relatedId].HasRetainedStartPred;
                            }
                            else
                            {
                                int lagged = applyImpulseLag(remEarlyStart, remLag, calendar, relatedId, 4);
                                // Reached when the predecessor has not started or has already
                                // finished. An unstarted predecessor always makes the link
                                // retained.
                                if (!predecessorStarted)
                                {
                                    drivingDate = lagged;
                                    isRetained = true;
                                }
                                else
                                {
                                    if (!activityFinished)
                                    {
                                        int fromActual = applyLag(predecessorActualStart, schedule.lags.rawArrayUnsafe[relId], calendar);
                                        if (!(fromActual < lagged))
                                        {
                                            lagged = fromActual;
                                        }
                                    }
                                    drivingDate = lagged;
                                    isRetained = lagged > inputDataDate || actRetainedAncestorFlags.rawArrayUnsafe[relatedId].HasRetainedStartPred;
                                }
                            }
                        }
                        else if (predecessorStarted && !predecessorFinished)
                        {
                            // Without a lag, an in-progress predecessor contributes the later of
                            // its actual start and its logical early start. Retention here comes
                            // only from its ancestors.
                            int logicalEarlyStart = actLogicalEarlyStarts.rawArrayUnsafe[relatedId];
                            drivingDate = predecessorActualStart < logicalEarlyStart ? logicalEarlyStart : predecessorActualStart;
                            isRetained = actRetainedAncestorFlags.rawArrayUnsafe[relatedId].HasRetainedStartPred;
                        }
                        else
                        {
                            drivingDate = remEarlyStart;
                            isRetained = !predecessorStarted || actRetainedAncestorFlags.rawArrayUnsafe[relatedId].HasRetainedStartPred;
                        }
                    }

                    // The per-relationship results are stored before batching, so later stages can
                    // read every link's driving date, not just the winning one.
                    actDriverDates.rawArrayUnsafe[relId] = drivingDate;
                    relDrivingDateIsRetained.rawArrayUnsafe[relId] = isRetained;
                    // FS and SS links feed the start-side batch, and FF and SF links feed the
                    // finish-side batch. A single retained link marks its whole side as retained.
                    if (relType == RelationshipType.Finish_to_Start || relType == RelationshipType.Start_to_Start)
                    {
                        if (batchActivityDate < drivingDate)
                        {
                            batchActivityDate = drivingDate;
                        }
                        batchHasRetainedDrivingDate = batchHasRetainedDrivingDate || isRetained;
                    }
                    else
                    {
                        if (batchFlagDate < drivingDate)
                        {
                            batchFlagDate = drivingDate;
                        }
                        batchDrivingDateIsRetained = batchDrivingDateIsRetained || isRetained;
                    }
                }
                relIndex++;
                morePredecessors = (relFlags & 134217728) == 0;
            }

            int activityFlags = activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt;
            // Flag 2 adds an external early start as one more start-side driver. It is retained
            // only when it lies after the data date.
            if ((activityFlags & 2) != 0)
            {
                int date = schedule.activityExternalEarlyStarts[activity.id].Date;
                if (batchActivityDate < date)
                {
                    batchActivityDate = date;
                }
                batchHasRetainedDrivingDate = batchHasRetainedDrivingDate || date > inputDataDate;
            }
            // Flag 1 adds the suspension's resume date, which is the second item of the stored
            // pair, in the same way.
            if ((activityFlags & 1) != 0)
            {
                int resumeDate = schedule.activitySuspendResumeDates[activity.id].Item2;
                if (batchActivityDate < resumeDate)
                {
                    batchActivityDate = resumeDate;
                }
                batchHasRetainedDrivingDate = batchHasRetainedDrivingDate || resumeDate > inputDataDate;
            }

            // Value 2 records a retained start side. Value 1 is set when either side is retained,
            // so a retained start also marks the finish. Successors read this entry as their
            // predecessor's flags.
            byte startFlag = batchHasRetainedDrivingDate ? (byte)2 : (byte)0;
            byte finishFlag = (batchHasRetainedDrivingDate || batchDrivingDateIsRetained) ? (byte)1 : (byte)0;
            actRetainedAncestorFlags.rawArrayUnsafe[activity.id] = new ActivityRetainedAncestorFlags((byte)(startFlag | finishFlag));

            int logicalStart;
            int logicalFinish;
            switch ((ActivityType)(activity.predsOffset_activityType & 7))
            {
                // A milestone has one date, so both batches merge into it by taking the later one.
                // The unused end is set to MinValue.
                case ActivityType.StartMilestone:
                    logicalStart = batchActivityDate < batchFlagDate ? batchFlagDate : batchActivityDate;
                    logicalFinish = int.MinValue;
                    break;
                case ActivityType.FinishMilestone:
                    logicalStart = int.MinValue;
                    logicalFinish = batchActivityDate < batchFlagDate ? batchFlagDate : batchActivityDate;
                    break;
                default:
                    // A normal activity keeps the two sides separate. Aligning them against the
                    // activity's duration is not done here.
                    logicalStart = batchActivityDate;
                    logicalFinish = batchFlagDate;
                    break;
            }
            output.actLogicalEarlyStarts.rawArrayUnsafe[activity.id] = logicalStart;
            output.actLogicalEarlyFinishes.rawArrayUnsafe[activity.id] = logicalFinish;
            return new System.ValueTuple<int, int>(logicalStart, logicalFinish);

            Calendars.ProcessedCalendar getLagCalendar(int predecessorCalendarId)
            {
                // Picks the calendar that lag arithmetic runs on, from the schedule-wide mode. The
                // project-default case reads projectDefaultCalendarId through Value, so that mode
                // needs the id to be set.
                switch (schedule.lagCalendarMode)
                {
                    case LagCalendarMode.UsePredecessorActivityCalendar:
                        return schedule.calendars.rawArrayUnsafe[predecessorCalendarId];
                    case LagCalendarMode.UseSuccessorActivityCalendar:
                        return schedule.calendars.rawArrayUnsafe[activity.calendarId];
                    case LagCalendarMode.Use24Hour:
                        return schedule.calendar24hr;
                    case LagCalendarMode.UseProjectDefaultCalendar:
                        return schedule.calendars.rawArrayUnsafe[schedule.projectDefaultCalendarId.Value];
                    default:
                        throw new Exception("impossible");
                }
            }

            // shiftMask picks the flag checked for this use: 1 for a logical start, 2 for a
            // remaining finish, 4 for a remaining start. The endpoint-aware lag applies only under
            // a backward or forward impulse, and only when the date is exactly one tick
            // before the end of a working unit.
            int applyImpulseLag(int date, int lag, Calendars.ProcessedCalendar calendar, int relatedId, int shiftMask)
            {
                // Any impulse other than Backward or Forward always takes the plain applyLag path
                // at the end.
                bool shiftsOnEndpoint = impulse == Engine.Impulse.Backward
                    || impulse == Engine.Impulse.Forward;
                if (shiftsOnEndpoint
                    && (actImpulse.rawArrayUnsafe[relatedId].shiftFlags & shiftMask) != 0
                    && calendar.ToRealTimeFinish(calendar.ToWorkingTime(date) + 1) - 1 == date)
                {
                    // A backward impulse uses the finish-endpoint form of the lag, and a forward
                    // impulse uses the start-endpoint form.
                    return impulse == Engine.Impulse.Backward
                        ? applyLagWithFinishEndpoint(date, lag, calendar)
                        : applyLagWithStartEndpoint(date, lag, calendar);
                }
                return applyLag(date, lag, calendar);
            }
        }

        /// <summary>
        /// Resets one activity's backward-pass results to neutral values before the pass computes
        /// them again. Floats and late dates are set to their maximum, and the driving and
        /// criticality markers are set to false or default.
        /// </summary>
        internal static void backwardPassClearActivityOutput<a>(ScheduleInputs<a> schedule, ActivityInputs activity, BackwardPassOutput output)
        {
            int id = activity.id;
            output.actStartTotalFloats.rawArrayUnsafe[id] = int.MaxValue;
            output.actFinishTotalFloats.rawArrayUnsafe[id] = int.MaxValue;
            output.actRemLateStarts.rawArrayUnsafe[id] = InstantWithStability.MaxValue;
            output.actRemLateFinishes.rawArrayUnsafe[id] = InstantWithStability.MaxValue;
            output.actLogicalLateStarts.rawArrayUnsafe[id] = InstantWithStability.MaxValue;
            output.actTotalFloatDrivenByProjectFinish.rawArrayUnsafe[id] = false;
            output.actStartWeakCriticalityCutoff.rawArrayUnsafe[id] = int.MaxValue;
            output.actWeakCriticality.rawArrayUnsafe[id] = default(WeakCriticality);
            // Only this activity's successor relationships are reset, so each relationship is
            // cleared once, through the activity it leaves.
            foreach (ref RelationshipInputs item in Drarotro.Helpers.getActivitySuccessorRelationships<a>(schedule, activity))
            {
                RelationshipInputs relationshipInputs = item;
                // The relationship id is the low 25 bits of the packed word, as in the forward
                // pass.
                int relId = relationshipInputs.exists_ignored_hasLag_unused_isFinal_relType_id & 33554431;
                output.relTotalFloat.rawArrayUnsafe[relId] = int.MaxValue;
                output.relIsDriving.rawArrayUnsafe[relId] = false;
            }
        }

        internal static System.ValueTuple<InstantWithStability, InstantWithStability> computeActivityLateDates(ActivityInputs activity, Calendars.ProcessedCalendar calendar, System.ValueTuple<InstantWithStability, InstantWithStability> logicalLateDates)
        {
            InstantWithStability logicalLateStart = logicalLateDates.Item1;
            InstantWithStability logicalLateFinish = logicalLateDates.Item2;
            System.ValueTuple<InstantWithStability, InstantWithStability> valueTuple;
            // When neither logical late date was set, the activity has no late dates, so both stay
            // at MaxValue.
            if (logicalLateStart.IsMaxValue && logicalLateFinish.IsMaxValue)
            {
                valueTuple = new System.ValueTuple<InstantWithStability, InstantWithStability>(InstantWithStability.MaxValue, InstantWithStability.MaxValue);
            }
            else if (activity.actualFinishR < int.MaxValue)
            {
                InstantWithStability earliest = LanguagePrimitives.HashCompare.GenericLessThanIntrinsic<InstantWithStability>(logicalLateStart, logicalLateFinish) ? logicalLateStart : logicalLateFinish;
                valueTuple = new System.ValueTuple<InstantWithStability, InstantWithStability>(earliest, earliest);
            }
            else
            {
                // An unfinished activity has its two logical late dates reconciled by
                // alignLogicalDates using its calendar, with null passed as the final argument.
                valueTuple = alignLogicalDates(activity, calendar, logicalLateStart, logicalLateFinish, null);
            }
            return new System.ValueTuple<InstantWithStability, InstantWithStability>(valueTuple.Item1, valueTuple.Item2);
        }
    }
}
