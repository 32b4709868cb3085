/*
 * Derives one activity's logical early start and logical early finish in a forward pass from its
 * predecessor relationships, taking recorded progress into account and measuring lags on the
 * calendar chosen by the schedule's lag calendar mode. Each predecessor's driving date is taken
 * from one of three sources: the related activity's actual start, the period start data date, or
 * its remaining early start or finish already stored in the ForwardPassOutput. That date is
 * shifted by the lag where one is set, then stored per relationship with an active flag.
 * Start-side and finish-side drivers are folded by maximum into two running dates. External early
 * starts and suspension resume dates can raise the start before milestones collapse both into one
 * date, which is written to the output and returned.
 */
using System;

namespace Drarotro.Scheduling;

public static partial class Engine
{
    /// <summary>
    /// Reads actRemEarlyStarts and actRemEarlyFinishes of every predecessor, so those must already
    /// hold this pass's values for the related activities. The returned tuple is (logical early
    /// start, logical early finish), and Int32.MinValue marks a side that nothing drives.
    /// </summary>
    internal static (int, int) computeLogicalDatesSDAProgressOverrideNonstandardLagCalendar<a>(
        Impulse impulse,
        UtilFs.Collections.TypedIndexArray<ActShiftingStatus> actImpulse,
        ScheduleInputs<a> schedule,
        ActivityInputs activity,
        ForwardPassOutput output)
    {
        ActivityRetainedAncestorFlags activityRetainedAncestorFlags = default;

        // Int32.MinValue is the identity for the Int32.Max folds below, so a side with no driver
        // ends at MinValue.
        var logicalEarlyStart_SS = System.Int32.MinValue;
        var logicalEarlyFinish_FF = System.Int32.MinValue;

        var inputDataDate = output.inputDataDate;
        var relDrivingDates = output.relDrivingDates;
        var actRetainedAncestorFlags = output.actRetainedAncestorFlags;
        var relDrivingDateIsActive = output.relDrivingDateIsActive;

        // The predecessor list is packed and contiguous: the offset sits in the bits above the low
        // 3 type bits, and the loop ends only through the isFinal bit on a relationship, not
        // through its condition.
        for (int idxArc = (activity.predsOffset_activityType >> 3) + 0 * 1; idxArc >= 0; idxArc++)
        {
            var relationship = schedule.predecessorRelationships[idxArc];

            // The packed word holds the relationship id in bits 0-24, the type in bits 25-26,
            // isFinal in bit 27, hasLag in bit 29 and bits 30-31 for the existence checks. For
            // example, 0xA0000007 is relationship 7 with a lag, not final.
            var relationshipId = relationship.exists_ignored_hasLag_unused_isFinal_relType_id & ((1 << 25) - 1);

            // A relationship is used only when bit 31 is set and bit 30 is clear, because the
            // masked value then equals exactly 0x80000000, which is Int32.MinValue. For 0xA0000007
            // the mask gives 0x80000000, so it is used.
            if ((relationship.exists_ignored_hasLag_unused_isFinal_relType_id & (0b11 << 30)) != System.Int32.MinValue)
            {
                // A missing or ignored relationship drives nothing.
                relDrivingDates[relationshipId] = int.MinValue;
                relDrivingDateIsActive[relationshipId] = false;

                // A skipped relationship can still be the last in the list, so the final bit must
                // end the loop here too or it would run into the next activity's predecessors.
                if ((relationship.exists_ignored_hasLag_unused_isFinal_relType_id & (1 << 27)) != 0)
                {
                    break;
                }

                continue;
            }

            var relatedActivityId = relationship.relatedId;

            var relatedActivity = schedule.activities[relatedActivityId];

            // The low 3 bits of predsOffset_activityType hold the activity type and the rest hold
            // the predecessor offset.
            var relatedActivityType = (Drarotro.ActivityType)(relatedActivity.predsOffset_activityType & ((1 << 3) - 1));

            var relType = (Drarotro.RelationshipType)((relationship.exists_ignored_hasLag_unused_isFinal_relType_id >> 25) & 0b11);

            // A milestone has a single date, so the relationship is taken to that date.
            Drarotro.RelationshipType relationshipType;
            switch (relatedActivityType)
            {
                case Drarotro.ActivityType.StartMilestone:
                    relationshipType = relType switch
                    {
                        Drarotro.RelationshipType.FinishToStart => Drarotro.RelationshipType.StartToStart,
                        Drarotro.RelationshipType.FinishToFinish => Drarotro.RelationshipType.StartToFinish,

                        _ => relType,
                    };
                    break;

                case Drarotro.ActivityType.FinishMilestone:
                    relationshipType = relType switch
                    {
                        Drarotro.RelationshipType.StartToStart => Drarotro.RelationshipType.FinishToStart,
                        Drarotro.RelationshipType.StartToFinish => Drarotro.RelationshipType.FinishToFinish,

                        _ => relType,
                    };
                    break;

                default:
                    relationshipType = relType;
                    break;
            }

            int relatedLogicalDate;
            bool note;

            switch (relationshipType)
            {
                case Drarotro.RelationshipType.FinishToStart:
                case Drarotro.RelationshipType.FinishToFinish:
                {
                    // Finish-based links are driven by the predecessor's remaining early finish
                    // from this pass.
                    var relatedActivityRemEarlyFinish = output.actRemEarlyFinishes[relatedActivityId];

                    {
                        var hasLag = (relationship.exists_ignored_hasLag_unused_isFinal_relType_id & (1 << 29)) != 0;

                        if (hasLag)
                        {
                            var lag = schedule.lags[relationshipId];

                            Calendars.ProcessedCalendar calendar;
                            // Each lag calendar mode picks which calendar measures the lag;
                            // ProjectDefaultCalendar needs defaultCalendarId to have a value, or
                            // .Value throws.
                            switch (schedule.lagCalendarMode)
                            {
                                case Drarotro.LagCalendarMode.PredecessorActivityCalendar:
                                    calendar = schedule.calendars[relatedActivity.calendarId];
                                    break;

                                case Drarotro.LagCalendarMode.SuccessorActivityCalendar:
                                    calendar = schedule.calendars[activity.calendarId];
                                    break;

                                case Drarotro.LagCalendarMode.Standard24HourCalendar:
                                    calendar = schedule.calendar24hr;
                                    break;

                                case Drarotro.LagCalendarMode.ProjectDefaultCalendar:
                                    calendar = schedule.calendars[schedule.defaultCalendarId.Value];
                                    break;

                                default:
                                    throw new System.Exception("impossible");
                            }

                            // For an in-progress predecessor whose date survives the round trip,
                            // the date is passed through a working-time conversion, stepped one
                            // unit, mapped back as a real-time finish and stepped back one. In
                            // that case the lag is applied with an explicit endpoint: finish for a
                            // backward impulse, start for a forward one. Every other case uses
                            // plain applyLag.
                            var lagLogicalEndpoint = relatedActivityRemEarlyFinish;
                            switch (impulse)
                            {
                                case Impulse.Backward:

                                    if (actImpulse[relatedActivityId].IsInProgress() &&
                                        (calendar.ToRealTimeFinish(calendar.ToWorkingTime(relatedActivityRemEarlyFinish) + 1) - 1) == relatedActivityRemEarlyFinish)
                                    {
                                        lagLogicalEndpoint = applyLagWithFinishEndpoint(relatedActivityRemEarlyFinish, lag, calendar);
                                    }
                                    else
                                    {
                                        lagLogicalEndpoint = applyLag(relatedActivityRemEarlyFinish, lag, calendar);
                                    }
                                    break;

                                case Impulse.Forward:

                                    if (actImpulse[relatedActivityId].IsInProgress() &&
                                        (calendar.ToRealTimeFinish(calendar.ToWorkingTime(relatedActivityRemEarlyFinish) + 1) - 1) == relatedActivityRemEarlyFinish)
                                    {
                                        lagLogicalEndpoint = applyLagWithStartEndpoint(relatedActivityRemEarlyFinish, lag, calendar);
                                    }
                                    else
                                    {
                                        lagLogicalEndpoint = applyLag(relatedActivityRemEarlyFinish, lag, calendar);
                                    }
                                    break;

                                default:
                                    lagLogicalEndpoint = applyLag(relatedActivityRemEarlyFinish, lag, calendar);
                                    break;
                            }

                            relatedLogicalDate = lagLogicalEndpoint;
                            // actualFinishR of Int32.MaxValue marks no actual finish. The link
                            // stays active while the predecessor is unfinished or its lagged date
                            // still falls after the input data date.
                            note = relatedActivity.actualFinishR == System.Int32.MaxValue || lagLogicalEndpoint > inputDataDate;
                        }
                        else
                        {
                            relatedLogicalDate = relatedActivityRemEarlyFinish;
                            // Without a lag, only an unfinished predecessor keeps the link active.
                            note = relatedActivity.actualFinishR == System.Int32.MaxValue;
                        }
                    }

                    break;
                }

                default: // SS / SF
                {
                    // A predecessor with an actual start drives from recorded progress instead of
                    // its remaining early start.
                    if (relatedActivity.actualStartR < System.Int32.MaxValue)
                    {
                        var startDataDate = schedule.periodStartDataDate;

                        {
                            var today = startDataDate;

                            // Bit 3 of the related activity's flags is wasStartedInFuture; such a
                            // start is pinned to the period start data date instead of the
                            // recorded actual start.
                            var wasStartedInFuture = (relatedActivity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & (1 << 3)) != 0;

                            relatedLogicalDate = wasStartedInFuture ? today : relatedActivity.actualStartR;
                        }

                        {
                            var hasLag = (relationship.exists_ignored_hasLag_unused_isFinal_relType_id & (1 << 29)) != 0;

                            if (hasLag)
                            {
                                var lag = schedule.lags[relationshipId];

                                Calendars.ProcessedCalendar calendar;
                                switch (schedule.lagCalendarMode)
                                {
                                    case Drarotro.LagCalendarMode.PredecessorActivityCalendar:
                                        calendar = schedule.calendars[relatedActivity.calendarId];
                                        break;

                                    case Drarotro.LagCalendarMode.SuccessorActivityCalendar:
                                        calendar = schedule.calendars[activity.calendarId];
                                        break;

                                    case Drarotro.LagCalendarMode.Standard24HourCalendar:
                                        calendar = schedule.calendar24hr;
                                        break;

                                    case Drarotro.LagCalendarMode.ProjectDefaultCalendar:
                                        calendar = schedule.calendars[schedule.defaultCalendarId.Value];
                                        break;

                                    default:
                                        throw new System.Exception("impossible");
                                }

                                // Started predecessors always use plain applyLag, without the
                                // in-progress endpoint variants used for unstarted ones.
                                var successorAvailable = applyLag(relatedLogicalDate, lag, calendar);
                                relatedLogicalDate = successorAvailable;
                                // The lagged date counts only if it lands after the input data
                                // date; an unlagged actual start counts as inactive.
                                note = successorAvailable > inputDataDate;
                            }
                            else
                            {
                                note = false;
                            }
                        }
                    }
                    else
                    {
                        // A predecessor with no actual start is driven by its remaining early
                        // start, and the link is active whether or not a lag applies.
                        var relatedActivityRemEarlyStart = output.actRemEarlyStarts[relatedActivityId];

                        {
                            var hasLag = (relationship.exists_ignored_hasLag_unused_isFinal_relType_id & (1 << 29)) != 0;
                            if (hasLag)
                            {
                                var lag = schedule.lags[relationshipId];

                                Calendars.ProcessedCalendar calendar;
                                switch (schedule.lagCalendarMode)
                                {
                                    case Drarotro.LagCalendarMode.PredecessorActivityCalendar:
                                        calendar = schedule.calendars[relatedActivity.calendarId];
                                        break;

                                    case Drarotro.LagCalendarMode.SuccessorActivityCalendar:
                                        calendar = schedule.calendars[activity.calendarId];
                                        break;

                                    case Drarotro.LagCalendarMode.Standard24HourCalendar:
                                        calendar = schedule.calendar24hr;
                                        break;

                                    case Drarotro.LagCalendarMode.ProjectDefaultCalendar:
                                        calendar = schedule.calendars[schedule.defaultCalendarId.Value];
                                        break;

                                    default:
                                        throw new System.Exception("impossible");
                                }

                                var lagLogicalEndpoint = relatedActivityRemEarlyStart;
                                switch (impulse)
                                {
                                    case Impulse.Backward:

                                        // The same endpoint choice as the finish-based branch,
                                        // applied to the remaining early start.
                                        if (actImpulse[relatedActivityId].IsInProgress() &&
                                            (calendar.ToRealTimeFinish(calendar.ToWorkingTime(relatedActivityRemEarlyStart) + 1) - 1) == relatedActivityRemEarlyStart)
                                        {
                                            lagLogicalEndpoint = applyLagWithFinishEndpoint(relatedActivityRemEarlyStart, lag, calendar);
                                        }
                                        else
                                        {
                                            lagLogicalEndpoint = applyLag(relatedActivityRemEarlyStart, lag, calendar);
                                        }
                                        break;

                                    case Impulse.Forward:

                                        if (actImpulse[relatedActivityId].IsInProgress() &&
                                            (calendar.ToRealTimeFinish(calendar.ToWorkingTime(relatedActivityRemEarlyStart) + 1) - 1) == relatedActivityRemEarlyStart)
                                        {
                                            lagLogicalEndpoint = applyLagWithStartEndpoint(relatedActivityRemEarlyStart, lag, calendar);
                                        }
                                        else
                                        {
                                            lagLogicalEndpoint = applyLag(relatedActivityRemEarlyStart, lag, calendar);
                                        }
                                        break;

                                    default:
                                        lagLogicalEndpoint = applyLag(relatedActivityRemEarlyStart, lag, calendar);
                                        break;
                                }

                                relatedLogicalDate = lagLogicalEndpoint;
                                note = true;
                            }
                            else
                            {
                                relatedLogicalDate = relatedActivityRemEarlyStart;
                                note = true;
                            }
                        }
                    }

                    break;
                }
            }

            // Driving dates and active flags are indexed by relationship id, not by loop position.
            relDrivingDates[relationshipId] = relatedLogicalDate;
            relDrivingDateIsActive[relationshipId] = note;

            // The remapped type decides the side. FS and SS raise the start, while SF and FF fall
            // through to the finish, so a start milestone's FF link counts as SF and raises the
            // finish.
            switch (relationshipType)
            {
                case Drarotro.RelationshipType.FinishToStart:
                case Drarotro.RelationshipType.StartToStart:
                    // Example: drivers 100 and 140 on the start side leave logicalEarlyStart_SS at
                    // 140.
                    logicalEarlyStart_SS = System.Int32.Max(logicalEarlyStart_SS, relatedLogicalDate);
                    break;

                default:
                    logicalEarlyFinish_FF = System.Int32.Max(logicalEarlyFinish_FF, relatedLogicalDate);
                    break;
            }

            var is_final = (relationship.exists_ignored_hasLag_unused_isFinal_relType_id & (1 << 27)) != 0;

            if (is_final)
            {
                break;
            }
        }

        // Bit 1 is hasExternalEarlyStart; the external date can only raise the start, never lower
        // it.
        if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & (1 << 1)) != 0)
        {
            var externalEarly = schedule.activityExternalEarlyStarts[activity.id];

            var externalActStart = externalEarly.Date;
            var logicalEarlyStart_SS__ExternalStart = System.Int32.Max(logicalEarlyStart_SS, externalActStart);
            logicalEarlyStart_SS = logicalEarlyStart_SS__ExternalStart;
        }

        // Bit 0 is hasSuspension; Item2 of the suspend/resume pair is the resume date, and the
        // start is raised to at least that date.
        if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & (1 << 0)) != 0)
        {
            var dates = schedule.activitySuspendResumeDates[activity.id];

            var tailingSuspensionResumeDate = dates.Item2;
            var logicalEarlyStart_SS__TailingSuspensionResume = System.Int32.Max(logicalEarlyStart_SS, tailingSuspensionResumeDate);
            logicalEarlyStart_SS = logicalEarlyStart_SS__TailingSuspensionResume;
        }

        // The retained ancestor flags are stored for this activity using the local value, which
        // stays at its default in this method.
        actRetainedAncestorFlags[activity.id] = activityRetainedAncestorFlags;

        var activityType = (Drarotro.ActivityType)(activity.predsOffset_activityType & ((1 << 3) - 1));

        // A milestone has a single date, driven by all of its relationships.
        var (logicalEarlyStart, logicalEarlyFinish) = (logicalEarlyStart_SS, logicalEarlyFinish_FF)
        switch
        {
            // Example: a start milestone with start side 100 and finish side 120 yields (120,
            // MinValue), while a finish milestone with the same inputs yields (MinValue, 120).
            var (ls, lf) when activityType is Drarotro.ActivityType.StartMilestone => (System.Int32.Max(ls, lf), System.Int32.MinValue),
            var (ls, lf) when activityType is Drarotro.ActivityType.FinishMilestone => (System.Int32.MinValue, System.Int32.Max(ls, lf)),

            var x => x,
        };

        // Both output arrays are written for every activity, including MinValue sentinels for
        // undriven sides.
        output.actLogicalEarlyStarts[activity.id] = logicalEarlyStart;
        output.actLogicalEarlyFinishes[activity.id] = logicalEarlyFinish;

        return (logicalEarlyStart, logicalEarlyFinish);
    }
}
