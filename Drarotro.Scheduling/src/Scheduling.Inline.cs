/*
 * Computes, for one activity in a forward pass, the logical early start and finish under a
 * progress-override rule, along with each predecessor relationship's driving date, active flag and
 * remaining lag. Each non-dissolved predecessor has its relationship type adjusted for milestone
 * predecessors. The lag is then applied on the calendar chosen by the schedule's lag calendar
 * mode, measured from the predecessor's remaining early finish, actual start or remaining early
 * start. Per-relationship results go into output arrays indexed by relationship id. The latest
 * driving date on each side sets the activity's start or finish. Milestones are then collapsed to
 * one side before the pair is stored by activity id.
 */
using System;
using Microsoft.FSharp.Core;
using Drarotro;
using UtilFs.Collections;

namespace Drarotro.Scheduling
{
    public static partial class Engine
    {
        // Follows the P6 lag calendar options.
        public static Calendars.ProcessedCalendar getLagCalendarInline<T>(
            ScheduleInputs<T> schedule, ActivityInputs pred, ActivityInputs succ)
        {
            // The mode picks which calendar measures lag time; the two activity modes index the
            // calendars array by that activity's calendarId, and SpecificCalendar reads
            // projectDefaultCalId.Value, so that id must hold a value in this mode.
            switch (schedule.lagCalendarMode)
            {
                case LagCalendarMode.PredecessorActivityCalendar:
                    return schedule.calendars.rawArrayUnsafe[pred.calendarId];
                case LagCalendarMode.SuccessorActivityCalendar:
                    return schedule.calendars.rawArrayUnsafe[succ.calendarId];
                case LagCalendarMode.TwentyFourHourDay:
                    return schedule.calendar24hr;
                case LagCalendarMode.SpecificCalendar:
                    return schedule.calendars.rawArrayUnsafe[schedule.projectDefaultCalId.Value];
                default:
                    // Any mode outside the four listed cases ends in an exception rather than a
                    // default calendar.
                    throw new Exception("impossible");
            }
        }
    
        /// <summary>
        /// Chooses the calendar exactly as getLagCalendarInline does; computeRemainingLagWithInputs
        /// calls this one, while computeLogicalDatesP6ProgressOverride calls the inline one.
        /// </summary>
        public static Calendars.ProcessedCalendar getLagCalendar<T>(
            ScheduleInputs<T> schedule,ActivityInputs pred, ActivityInputs succ)
        {
            switch (schedule.lagCalendarMode)
            {
                case LagCalendarMode.PredecessorActivityCalendar:
                    return schedule.calendars.rawArrayUnsafe[pred.calendarId];
                case LagCalendarMode.SuccessorActivityCalendar:
                    return schedule.calendars.rawArrayUnsafe[succ.calendarId];
                case LagCalendarMode.TwentyFourHourDay:
                    return schedule.calendar24hr;
                case LagCalendarMode.SpecificCalendar:
                    return schedule.calendars.rawArrayUnsafe[schedule.projectDefaultCalId.Value];
                default:
                    throw new Exception("impossible");
            }
        }

        // The returned value is a lag that will EXTEND the pred successor distance, so must have a 0 floor.
        public static int computeRemainingLagWithInputs<T>(
            ScheduleInputs<T> schedule, ActivityInputs activity, RelationshipInputs predRelationship)
        {
            // A dissolved relationship or one without lag contributes no remaining lag.
            if (!predRelationship.isDissolved && predRelationship.hasLag)
            {
                // Lags are indexed by relationship id, and the predecessor is found through
                // relatedId.
                var lag = schedule.lags.rawArrayUnsafe[predRelationship.id];
                var pred = schedule.activities.rawArrayUnsafe[predRelationship.relatedId];
                var relType = predRelationship.relType; 
                var lagCalendar = getLagCalendar(schedule, pred, activity);
                // Only finish-to-start is handled here; other types go to remainingLagAfterActuals
                // with the same lag and calendar.
                if (relType == RelationshipType.FinishStart)
                {
                    // When both ends are completed the lag is treated as fully used up.
                    if (activity.isCompleted && pred.isCompleted)
                    {
                        return 0;
                    }
                    else if (pred.actualFinishR <= schedule.dataDate)
                    { 
                        // Working minutes already elapsed since the predecessor's actual finish
                        // count against the lag, e.g. lag 480 with 300 elapsed leaves 180, while
                        // 600 elapsed gives -120, which the floor below turns into 0.
                        var remWorkingMinutesFromPredFinishToNow = 
                            lagCalendar.GetWorkingMinutesBetween(pred.actualFinishR, schedule.dataDate);
                        var lag2 = lag - remWorkingMinutesFromPredFinishToNow;
                        if (0 < lag2)
                        {
                            return lag2;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        // The predecessor has not finished by the data date, so none of the lag
                        // has been consumed yet.
                        return lag;
                    }
                    
                }
                else
                {
                    // Every relationship type other than FS is handled by remainingLagAfterActuals.
                    return remainingLagAfterActuals(schedule, activity, lag, pred, relType, lagCalendar, null);
                }
            }
            else
            {
                return 0;
            }
        }
        
        /// <summary>
        /// A start milestone keeps only a start, set to the later of the two inputs, with finish
        /// set to int.MinValue; a finish milestone mirrors this. For example, a start milestone
        /// given 100 and 140 becomes start 140 and finish int.MinValue. Other activity types pass
        /// through unchanged.
        /// </summary>
        internal static (int logicalStart, int logicalFinish) coerceAndStoreLogicalDates(
            ForwardPassOutput output, ActivityInputs activity,
            int logicalStart, int logicalFinish)
        { 
            switch (activity.activityType)
            {
                case ActivityType.StartMilestone:
                    int coercedLogicalStart;
                    if (logicalStart < logicalFinish)
                        coercedLogicalStart = logicalFinish;
                    else
                        coercedLogicalStart = logicalStart;
                    logicalFinish = int.MinValue;
                    logicalStart = coercedLogicalStart;
                    break;
                case ActivityType.FinishMilestone:
                    int coercedLogicalFinish;
                    if (logicalStart < logicalFinish)
                        coercedLogicalFinish = logicalFinish;
                    else
                        coercedLogicalFinish = logicalStart;
                    logicalFinish = coercedLogicalFinish;
                    logicalStart = int.MinValue;
                    break;
            }
            // Both values are written by activity id before returning, so callers get the same
            // pair that was stored.
            output.actLogicalEarlyStarts.rawArrayUnsafe[activity.id] = logicalStart;
            output.actLogicalEarlyFinishes.rawArrayUnsafe[activity.id] = logicalFinish;

            return (logicalStart, logicalFinish);
        }

        /// <summary>
        /// A start milestone has no finish, so FS from it becomes SS and FF becomes SF; a finish
        /// milestone has no start, so SS becomes FS and SF becomes FF.
        /// </summary>
        internal static RelationshipType correctRelTypeForPredType(
            ActivityType predActType, RelationshipType relType)
        {
            switch (predActType)
            {
                case ActivityType.StartMilestone:
                    switch (relType)
                    {
                        case RelationshipType.FinishStart:
                            return RelationshipType.StartStart;
                        case RelationshipType.FinishFinish:
                            return RelationshipType.StartFinish;
                        default:
                            return relType;
                    }
                case ActivityType.FinishMilestone:
                    switch (relType)
                    {
                        case RelationshipType.StartStart:
                            return RelationshipType.FinishStart;
                        case RelationshipType.StartFinish:
                            return RelationshipType.FinishFinish;
                        default:
                            return relType;
                    }
                default:
                    return relType;
            }
        }

        internal static (int drivingRemStart, int drivingRemFinish) computeLogicalDatesP6ProgressOverride<T>(
            ScheduleInputs<T> schedule, ActivityInputs activity, ForwardPassOutput output) 
        {
            // Default-constructed flags are stored unchanged for this activity at the end of the
            // method.
            var retainedAncestorFlags = new ActivityRetainedAncestorFlags();
            // int.MinValue means no driving date yet, so the first real date from the max
            // comparisons below replaces it.
            var drivingRemStart = int.MinValue;
            var drivingRemFinish = int.MinValue;

            var dataDate = output.inputDataDate;
            var remLags = schedule.remLags;
            var relDrivingDates = output.relDrivingDates; 
            var retAncestorFlags = output.actRetainedAncestorFlags;
            var relDrivingDateIsActive = output.relDrivingDateIsActive;
        
            // A negative offset means the activity has no predecessors. Otherwise its
            // relationships sit contiguously from this index, and the loop stops after the one
            // marked isFinal.
            var pred_i = activity.predsOffset;
            var exit_succ = pred_i < 0;
            while (!exit_succ)
            {
                var relationship = schedule.predecessorRelationships.rawArrayUnsafe[pred_i];
                var relId = relationship.id;
                // A dissolved relationship gets cleared outputs, so it neither drives a date,
                // counts as active, nor carries lag.
                if (relationship.isDissolved)
                {
                    relDrivingDates.rawArrayUnsafe[relId] = int.MinValue;
                    relDrivingDateIsActive.rawArrayUnsafe[relId] = false;
                    remLags.rawArrayUnsafe[relId] = 0;
                }
                else
                {
                    var predId = relationship.relatedId;
                    var pred = schedule.activities.rawArrayUnsafe[predId];
                    // The low three bits of the packed field hold the predecessor's activity type.
                    var predActType = (ActivityType)(pred.predsOffset_activityType & 7);

                    // Correct the relType based on activity or pred being a milestone that must be start or finish only.
                    var relType = correctRelTypeForPredType(
                        predActType, (RelationshipType)((relationship.exists_ignored_hasLag_unused_isFinal_relType_id >> 25) & 0b11));

                    (int relDrvRemDate, bool picked_a, int remLag) driving;
                    // The relationship type comes from the two bits starting at bit 25 of the
                    // packed field, after milestone correction.
                    switch (relType)
                    {
                        case RelationshipType.FinishStart:
                        case RelationshipType.FinishFinish:
                            // Finish-based relationships are driven by the predecessor's remaining
                            // early finish taken from the output arrays.
                            var predRemEarlyFinish = output.actRemEarlyFinishes.rawArrayUnsafe[predId];
                            if (relationship.hasLag)
                            {
                                var lag = schedule.lags.rawArrayUnsafe[relId];
                                var lagCalendar = getLagCalendarInline(schedule, pred, activity);
                                var laggedDate = applyLag(predRemEarlyFinish, lag, lagCalendar);
                                int remLag;
                                // int.MaxValue marks a missing actual date; when both activities
                                // have actual finishes, no lag remains.
                                if (pred.actualFinishR < int.MaxValue && activity.actualFinishR < int.MaxValue)
                                {
                                    remLag = 0;
                                }
                                else if (pred.actualFinishR <= dataDate)
                                {
                                    // Lag already elapsed between the predecessor's actual finish
                                    // and the data date is subtracted and floored at zero, as in
                                    // computeRemainingLagWithInputs.
                                    var lag2 = lag - lagCalendar.GetWorkingMinutesBetween(pred.actualFinishR, dataDate);
                                    remLag = 0 < lag2 ? lag2 : 0;
                                }
                                else
                                {
                                    remLag = lag;
                                }
                                // The relationship stays active while the predecessor lacks an
                                // actual finish or the lagged date still lies after the data date.
                                var picked_a = pred.actualFinishR >= int.MaxValue || laggedDate > dataDate;
                                driving = (laggedDate, picked_a, remLag);
                            }
                            else
                            {
                                // Without lag, the driving date is the remaining early finish
                                // itself, and it is active only while the predecessor has no
                                // actual finish.
                                driving = (predRemEarlyFinish, pred.actualFinishR >= int.MaxValue, 0);
                            }
                            break;
                        default:
                            if (relationship.hasLag)
                            {
                                var lag = schedule.lags.rawArrayUnsafe[relId];
                                var lagCalendar = getLagCalendarInline(schedule, pred, activity);
                                // For start-based relationships, a started predecessor contributes
                                // its actual start but never later than the data date, e.g. actual
                                // start 500 with data date 400 gives 400; otherwise its remaining
                                // early start is used.
                                int predStart;
                                if (pred.actualStartR < int.MaxValue)
                                    predStart = dataDate < pred.actualStartR ? dataDate : pred.actualStartR;
                                else
                                    predStart = output.actRemEarlyStarts.rawArrayUnsafe[predId];
                                var laggedDate = applyLag(predStart, lag, lagCalendar);
                                int remLag;
                                // No lag remains once this activity has finished and the
                                // predecessor has started.
                                if (activity.actualFinishR < int.MaxValue && pred.actualStartR < int.MaxValue)
                                {
                                    remLag = 0;
                                }
                                else if (pred.actualStartR <= dataDate)
                                {
                                    // Elapsed lag is measured from the unclamped actual start to
                                    // the data date, then floored at zero.
                                    var lag2 = lag - lagCalendar.GetWorkingMinutesBetween(pred.actualStartR, dataDate);
                                    remLag = 0 < lag2 ? lag2 : 0;
                                }
                                else
                                {
                                    remLag = lag;
                                }
                                var picked_a = pred.actualStartR >= int.MaxValue || laggedDate > dataDate;
                                driving = (laggedDate, picked_a, remLag);
                            }
                            else if (pred.actualStartR < int.MaxValue)
                            {
                                var predActualStart = dataDate < pred.actualStartR ? dataDate : pred.actualStartR;
                                // A started predecessor without lag is never marked active.
                                driving = (predActualStart, false, 0);
                            }
                            else
                            {
                                driving = (output.actRemEarlyStarts.rawArrayUnsafe[predId], true, 0);
                            }
                            break;
                    }

                    // Per-relationship results are stored by relationship id before being folded
                    // into the activity's dates.
                    relDrivingDates.rawArrayUnsafe[relId] = driving.relDrvRemDate;
                    relDrivingDateIsActive.rawArrayUnsafe[relId] = driving.picked_a;
                    remLags.rawArrayUnsafe[relId] = driving.remLag;

                    // FS and SS constrain the activity's start, while FF and SF constrain its
                    // finish; each side keeps the latest driving date.
                    switch (relType)
                    {
                        case RelationshipType.FinishStart:
                        case RelationshipType.StartStart:
                            drivingRemStart = driving.relDrvRemDate > drivingRemStart ? driving.relDrvRemDate : drivingRemStart;
                            break;
                        default:
                            drivingRemFinish = driving.relDrvRemDate > drivingRemFinish ? driving.relDrvRemDate : drivingRemFinish;
                            break;
                    }
                }
                pred_i++;
                exit_succ = relationship.isFinal;
            }
            // An external early start can only push the start later, never earlier.
            if (activity.hasExternalEarlyStart)
            {
                var externalEarlyStart = schedule.activityExternalEarlyStarts[activity.id]; 
                drivingRemStart = externalEarlyStart.Date > drivingRemStart ? externalEarlyStart.Date : drivingRemStart;
            }

            if (activity.hasSuspension)
            {
                // The second element of the suspend/resume pair likewise raises the start when it
                // is later.
                var suspendResumeDates = schedule.activitySuspendResumeDates[activity.id]; 
                drivingRemStart = suspendResumeDates.Item2 > drivingRemStart ? suspendResumeDates.Item2 : drivingRemStart;
            }

            ActivityRetainedAncestorFlags ancestorFlags = retainedAncestorFlags;

            retAncestorFlags.rawArrayUnsafe[activity.id] = ancestorFlags;

            // Milestone coercion runs last, so the stored and returned pair reflects any one-sided
            // collapse.
            var (logicalStart, logicalFinish) = coerceAndStoreLogicalDates(output, activity, drivingRemStart, drivingRemFinish);
            
            return (logicalStart, logicalFinish);
        }
    }
}
