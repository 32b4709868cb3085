/*
 * Computes the late dates, floats and criticality flags of a single activity during the backward
 * pass, and the float and driving flag of each of its successor links. It reads early dates from
 * the forward-pass output and successors' late dates and weak criticality from the backward-pass
 * output, so each successor is expected to be processed before this activity. A loop over the
 * activity's successor links folds each usable link into running minimum late dates, minimum gaps
 * and criticality flags. An optional shift of the activity's early dates follows, and then one of
 * three branches writes the activity's results: the target activity, another activity while a
 * target is set, or no target, where the project finish also bounds the late dates.
 */
namespace Drarotro.Scheduling;
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

public static partial class Engine
{
    /// <summary>
    /// targetActivityId picks which of the three final branches runs. isForwardImpulse and
    /// pseudoShiftingActsOutput are only handed on to shiftActivityAndTrackPseudoShifting. The
    /// results go into the arrays of backwardOutput, in slots indexed by activity id or by
    /// relationship index.
    /// </summary>
    internal static void backwardPassProcessActivityProgressOverride<T>(FSharpValueOption<int> targetActivityId, ScheduleInputs<T> schedule, bool isForwardImpulse, HashSet<int> pseudoShiftingActsOutput, ForwardPassOutput forwardOutput, BackwardPassOutput backwardOutput, ActivityInputs activity)
    {
        var arlErlyStrt = forwardOutput.actRemEarlyStarts;
        var arlErlyFin = forwardOutput.actRemEarlyFinishes;
        var arlStrtLat = backwardOutput.actRemLateStarts;
        var arlFinLat = backwardOutput.actRemLateFinishes;
        var relDrvIsActv = forwardOutput.relDrivingDateIsActive;
        var actTotFltIsDrvbPrjFin = backwardOutput.actTotalFloatDrivenByProjectFinish;
        var actStrtTotFlts = backwardOutput.actStartTotalFloats;
        var actFinTotFlts = backwardOutput.actFinishTotalFloats;
        var actWeakCrits = backwardOutput.actWeakCriticality;
        var relIsDrvgs = backwardOutput.relIsDriving;
        var relTotFlts = backwardOutput.relTotalFloat;
        var relDrvDats = forwardOutput.relDrivingDates;
        var relLags = schedule.remLags;
        // trueRemFens is keyed by activity id and is only consulted for successors, as a
        // replacement for their early finish.
        var trueRemFens = forwardOutput.trueRemFinishesForActivitiesAffectedByP6Bug;
        // cal is this activity's calendar and measures every activity-side gap and float below.
        // The successor's calendar is used only for the driving check.
        var cal = schedule.calendars.rawArrayUnsafe[activity.calendarId];
        // The accumulators start unbounded (MaxValue, int.MaxValue, false), so an activity with no
        // counted link keeps MaxValue logical late dates and float-like minima.
        var logLatStrt = InstantWithStability.MaxValue;
        var logLatFin = InstantWithStability.MaxValue;
        var flt1DrvPrjFin = false;
        var flt1DrvPrjSta = false;
        var flt2DrvPrjFin = false;
        var flt2DrvPrjSta = false;
        var totFlt = int.MaxValue;
        var totFltLf_ = int.MaxValue;
        // A negative succsOffset means no successor links, and the loop is skipped entirely.
        var hasSucc = activity.succsOffset >= 0;
        var succRelId = activity.succsOffset;
        while (hasSucc)
        {
            var rel = schedule.successorRelationships[succRelId];
            // One packed int carries the relationship index, type and flag bits. The loop reads
            // these fields through masks and shifts.
            var relFlags = rel.exists_ignored_hasLag_unused_isFinal_relType_id;
            // The low 25 bits are the relationship index used for every per-relation array here
            // (floats, driving flags, driving dates, lags, active flags). Both local names hold
            // the same value.
            var relTotFltId = relFlags & 33554431;
            var relDrvDatId = relTotFltId;
            // Only links whose top two bits are exactly bit 31 set and bit 30 clear, the pattern
            // equal to int.MinValue, are evaluated. Any other link gets MaxValue float, is marked
            // not driving, and is skipped apart from advancing the loop.
            if ((relFlags & -1073741824) != int.MinValue)
            {
                relTotFlts.rawArrayUnsafe[relTotFltId] = int.MaxValue;
                relIsDrvgs.rawArrayUnsafe[relDrvDatId] = false;
            }

            else
            {
                var relatedId = rel.relatedId;
                var related = schedule.activities.rawArrayUnsafe[relatedId];
                var constraintType = (ActivityConstraintType)(related.exists_activityConstraint & 7);
                // A successor with a mandatory start or finish does not take its dates from this
                // activity, so the link carries no float.
                if (constraintType == ActivityConstraintType.MandatoryStart || constraintType == ActivityConstraintType.MandatoryFinish)
                {
                    relTotFlts.rawArrayUnsafe[relTotFltId] = int.MaxValue;
                    relIsDrvgs.rawArrayUnsafe[relDrvDatId] = false;
                }

                else
                {
                    var relCal = schedule.calendars.rawArrayUnsafe[related.calendarId];
                    // The activity type sits in the low 3 bits of predsOffset_activityType, and
                    // the relationship type in bits 25–26 of the packed flags.
                    var actType = (ActivityType)(activity.predsOffset_activityType & 7);
                    var relationType = (RelationshipType)(relFlags >> 25 & 3);
                    // A start milestone has only a start, so its FS and FF links are treated as SS
                    // and SF. A finish milestone has only a finish, so its SS and SF links become
                    // FS and FF.
                    var relType = actType switch 
                    {ActivityType.StartMilestone => relationType switch 
                     {RelationshipType.FinishToStart => RelationshipType.StartToStart, RelationshipType.FinishToFinish => RelationshipType.StartToFinish, _ => relationType}, ActivityType.FinishMilestone => relationType switch 
                     {RelationshipType.StartToStart => RelationshipType.FinishToStart, RelationshipType.StartToFinish => RelationshipType.FinishToFinish, _ => relationType}, _ => relationType};
                    (int, InstantWithStability, int) relatedActDates;
                    // This switch picks the successor's side: FS and SS land on its start, FF and
                    // SF on its finish. The tuple is (successor early date, successor late date,
                    // successor critical date).
                    switch (relType)
                    {
                        case RelationshipType.FinishToStart:
                        case RelationshipType.StartToStart:
                            // A successor that already has an actual start gets an all-MaxValue
                            // tuple, which the check after the switch turns into a link with no
                            // float.
                            if (related.actualStartR < int.MaxValue)
                                relatedActDates = (int.MaxValue, InstantWithStability.MaxValue, int.MaxValue);
                            else
                            {
                                var relatedEarlyStart = arlErlyStrt.rawArrayUnsafe[relatedId];
                                var relatedWeakCrit = actWeakCrits.rawArrayUnsafe[relatedId];
                                // A critical early start exists only when weak criticality bit 0
                                // or 1 is set. It is the early start taken to working time and
                                // back with the finish-side conversion. Otherwise it is
                                // int.MaxValue, which only a MaxValue link date can reach.
                                var relatedCriticalES = (relatedWeakCrit.data & 3) != 0 ? relCal.ToRealTimeFinishUnsafe(relCal.ToWorkingTimeUnsafe(relatedEarlyStart)) : int.MaxValue;
                                relatedActDates = (relatedEarlyStart, arlStrtLat.rawArrayUnsafe[relatedId], relatedCriticalES);
                            }

                            break;
                        default:
                            if (related.actualFinishR < int.MaxValue)
                                relatedActDates = (int.MaxValue, InstantWithStability.MaxValue, int.MaxValue);
                            else
                            {
                                var relatedEarlyFinish = arlErlyFin.rawArrayUnsafe[relatedId];
                                var relatedWeakCrit = actWeakCrits.rawArrayUnsafe[relatedId];
                                // Bit 0 counts only while the successor has no actual start, while
                                // bit 1 counts regardless.
                                var relatedCriticalEF = (relatedWeakCrit.data & 1) == 1 && !(related.actualStartR < int.MaxValue) || (relatedWeakCrit.data & 2) == 2 ? relCal.ToRealTimeFinishUnsafe(relCal.ToWorkingTimeUnsafe(relatedEarlyFinish)) : int.MaxValue;
                                // When trueRemFens holds the successor, that value replaces its
                                // early finish, and its late finish is raised to at least that
                                // value, marked stable.
                                if (trueRemFens.TryGetValue(relatedId, out var trueRemEfn))
                                {
                                    var v = InstantWithStability.CreateNoMaxValue(trueRemEfn, true);
                                    var laf = arlFinLat.rawArrayUnsafe[relatedId];
                                    // This is the later of the two dates, e.g. v at 1000 and laf
                                    // at 900 gives 1000.
                                    var lf_ = v < laf ? laf : v;
                                    relatedActDates = (trueRemEfn, lf_, relatedCriticalEF);
                                }
                                else
                                    relatedActDates = (relatedEarlyFinish, arlFinLat.rawArrayUnsafe[relatedId], relatedCriticalEF);
                            }

                            break;
                    }

                    var (relatedEF, relatedLF, relatedCriticalDate) = relatedActDates;
                    // A MaxValue early date, which includes the actual-date cases above, leaves
                    // the link with no float and not driving.
                    if (relatedEF == int.MaxValue)
                    {
                        relTotFlts.rawArrayUnsafe[relTotFltId] = int.MaxValue;
                        relIsDrvgs.rawArrayUnsafe[relDrvDatId] = false;
                    }

                    else
                    {
                        InstantWithStability relatedELs;
                        // Bit 29 marks a link with a lag. The lag is read from remLags at the same
                        // relationship index and subtracted from the successor's late date.
                        if ((relFlags & 536870912) != 0)
                        {
                            var relLag = relLags.rawArrayUnsafe[relDrvDatId];
                            // An unbounded late date stays unbounded, and no calendar conversion
                            // is tried.
                            if (relatedLF.IsMaxValue)
                                relatedELs = relatedLF;
                            else
                            {
                                Calendars.ProcessedCalendar relLagCal;
                                // The lag calendar follows schedule.lagCalendarMode. Activity mode
                                // gives the same calendar as cal, and any unlisted mode throws.
                                switch (schedule.lagCalendarMode)
                                {
                                    case Drarotro.LagCalendarMode.Activity:
                                        relLagCal = schedule.calendars.rawArrayUnsafe[activity.calendarId];
                                        break;
                                    case Drarotro.LagCalendarMode.Relation:
                                        relLagCal = schedule.calendars.rawArrayUnsafe[related.calendarId];
                                        break;
                                    case Drarotro.LagCalendarMode.Hours_24:
                                        relLagCal = schedule.calendar24hr;
                                        break;
                                    case Drarotro.LagCalendarMode.ProjectDefault:
                                        relLagCal = schedule.calendars.rawArrayUnsafe[schedule.projectDefaultLagCalendarId.Value];
                                        break;
                                    default:
                                        throw new System.Exception("impossible");
                                }

                                // The lag is taken off in the lag calendar's working minutes and
                                // clamped at zero. E.g. a late date at working minute 600 with lag
                                // 120 gives 480, lag 900 gives 0, and lag −60 gives 660.
                                var lfWorkTime = relLagCal.ToWorkingTime(relatedLF.Instant);
                                var min = lfWorkTime - relLag;
                                var relELs = Math.Max(0, min);
                                // With a negative lag, the result is stable and start-converted
                                // only when the late date was stable and sat exactly on the
                                // start-side instant of its working minute. Otherwise it is
                                // finish-converted and unstable.
                                if (relLag < 0)
                                {
                                    if (relatedLF.IsStable)
                                    {
                                        if (relLagCal.ToRealTimeStartUnsafe(lfWorkTime) == relatedLF.Instant)
                                            relatedELs = InstantWithStability.CreateNoMaxValue(relLagCal.ToRealTimeStart(relELs), true);
                                        else
                                            relatedELs = InstantWithStability.CreateNoMaxValue(relLagCal.ToRealTimeFinish(relELs), false);
                                    }

                                    else
                                        relatedELs = InstantWithStability.CreateNoMaxValue(relLagCal.ToRealTimeFinish(relELs), false);
                                }

                                else if (relatedLF.IsStable)
                                    relatedELs = InstantWithStability.CreateNoMaxValue(relLagCal.ToRealTimeStart(relELs), true);
                                else
                                    relatedELs = InstantWithStability.CreateNoMaxValue(relLagCal.ToRealTimeFinish(relELs), !(relLagCal.ToRealTimeFinishUnsafe(lfWorkTime) == relatedLF.Instant));
                            }
                        }

                        else
                            relatedELs = relatedLF;
                        // relEF is the date this link drove the successor to in the forward pass,
                        // read at the relationship index.
                        var relEF = relDrvDats.rawArrayUnsafe[relDrvDatId];
                        // The link is driving when relEF reaches the successor's early date on the
                        // successor's calendar. E.g. equal dates give 0 minutes and driving, while
                        // relEF 30 working minutes early gives 30 and not driving.
                        relIsDrvgs.rawArrayUnsafe[relDrvDatId] = relCal.GetWorkingMinutesBetweenForPotentialNegativeStart(relEF, relatedEF) <= 0;
                        int relTotFlt;
                        // This switch picks this activity's side of the link: FS and FF leave from
                        // its finish, SS and SF from its start.
                        switch (relType)
                        {
                            case RelationshipType.FinishToStart:
                            case RelationshipType.FinishToFinish:
                                {
                                    // Once the activity has finished, its finish-side links carry
                                    // MaxValue float and add nothing to the finish accumulators.
                                    if (activity.actualFinishR < int.MaxValue)
                                        relTotFlt = int.MaxValue;
                                    else
                                    {
                                        // logLatFin keeps the earliest lag-adjusted successor late
                                        // date over all finish-side links.
                                        logLatFin = logLatFin < relatedELs ? logLatFin : relatedELs;
                                        // totFltLf_ keeps the smallest gap, in this activity's
                                        // working minutes, between a finish-side link date and the
                                        // successor's early date.
                                        totFltLf_ = Math.Min(totFltLf_, cal.GetWorkingMinutesBetweenForPotentialNegativeStart(relEF, relatedEF));
                                        // The link counts as critical when its date reaches the
                                        // successor's critical date. The flags are ORed, so one
                                        // such link sets them for good, and the second flag also
                                        // needs the link's driving date to be active.
                                        var drivesCritical = relEF >= relatedCriticalDate;
                                        flt1DrvPrjFin = flt1DrvPrjFin || drivesCritical;
                                        flt2DrvPrjFin = flt2DrvPrjFin || drivesCritical && relDrvIsActv.rawArrayUnsafe[relDrvDatId];
                                        // Link float runs from relEF to the successor's late date
                                        // before any lag adjustment. An unbounded late date gives
                                        // int.MaxValue.
                                        relTotFlt = relatedLF.IsMaxValue ? int.MaxValue : cal.GetWorkingMinutesBetweenForPotentialNegativeStart(relEF, relatedLF.Instant);
                                    }
                                    break;
                                }

                            default:
                                {
                                    // This is the start-side counterpart: it is gated on an actual
                                    // start and feeds logLatStrt, totFlt and the start flags.
                                    if (activity.actualStartR < int.MaxValue)
                                        relTotFlt = int.MaxValue;
                                    else
                                    {
                                        logLatStrt = logLatStrt < relatedELs ? logLatStrt : relatedELs;
                                        totFlt = Math.Min(totFlt, cal.GetWorkingMinutesBetweenForPotentialNegativeStart(relEF, relatedEF));
                                        var drivesCritical = relEF >= relatedCriticalDate;
                                        flt1DrvPrjSta = flt1DrvPrjSta || drivesCritical;
                                        flt2DrvPrjSta = flt2DrvPrjSta || drivesCritical && relDrvIsActv.rawArrayUnsafe[relDrvDatId];
                                        relTotFlt = relatedLF.IsMaxValue ? int.MaxValue : cal.GetWorkingMinutesBetweenForPotentialNegativeStart(relEF, relatedLF.Instant);
                                    }
                                    break;
                                }
                        }

                        // Every evaluated link gets its float written here, including int.MaxValue
                        // from the actual-date branches.
                        relTotFlts.rawArrayUnsafe[relTotFltId] = relTotFlt;
                    }
                }
            }

            // Successor links are stored contiguously from succsOffset.
            succRelId = succRelId + 1;
            // Bit 27 marks the last link, and the loop ends after processing it.
            hasSucc = (relFlags & 134217728) == 0;
        }

        // The logical late start is stored as the raw minimum over start-side links, before
        // milestone merging or the target override.
        backwardOutput.actLogicalLateStarts.rawArrayUnsafe[activity.id] = logLatStrt;
        // The shift applies only to constraint type 5 without an actual start.
        if ((activity.exists_activityConstraint & 7) == 5 && !(activity.actualStartR < int.MaxValue))
        {
            // This is the working-minute distance from the current early finish to the project
            // finish.
            var hasFinToSucc = cal.GetWorkingMinutesBetween(arlErlyFin.rawArrayUnsafe[activity.id], forwardOutput.projectFinish);
            // maxImpulse ends as the smallest of totFlt, totFltLf_ and hasFinToSucc. E.g. 120, 60
            // and 240 give 60, and with no successors both minima stay int.MaxValue, so it equals
            // hasFinToSucc.
            var totFltLfEs_ = Math.Min(totFlt, totFltLf_);
            int maxImpulse;
            if (activity.actualStartR < int.MaxValue)
                maxImpulse = Math.Min(totFltLf_, hasFinToSucc);
            else
                maxImpulse = totFltLfEs_ < hasFinToSucc ? totFltLfEs_ : hasFinToSucc;

            // Only a positive amount is applied. The early-date arrays are passed in, and they are
            // read again below.
            if (maxImpulse > 0)
                shiftActivityAndTrackPseudoShifting(isForwardImpulse, pseudoShiftingActsOutput, forwardOutput, activity, arlErlyStrt, arlErlyFin, cal, maxImpulse, null);
        }

        // Early dates are read after any shift above, so they reflect whatever it wrote.
        var erlyStrt = arlErlyStrt.rawArrayUnsafe[activity.id];
        var erlyFin = arlErlyFin.rawArrayUnsafe[activity.id];
        // The chosen target activity is pinned as fully critical with zero float. Its late dates
        // come from getForwardPassDates, or are MaxValue once it has finished.
        if (targetActivityId.IsSome && targetActivityId.Value == activity.id)
        {
            actTotFltIsDrvbPrjFin.rawArrayUnsafe[activity.id] = false;
            actStrtTotFlts.rawArrayUnsafe[activity.id] = 0;
            actFinTotFlts.rawArrayUnsafe[activity.id] = 0;
            actWeakCrits.rawArrayUnsafe[activity.id] = new WeakCriticality(true, true, true, true);
            var (lasStrt, lasFin) = activity.actualFinishR < int.MaxValue
                ? (InstantWithStability.MaxValue, InstantWithStability.MaxValue)
                : getForwardPassDates(forwardOutput, activity, cal, erlyStrt, null);
            arlStrtLat.rawArrayUnsafe[activity.id] = lasStrt;
            arlFinLat.rawArrayUnsafe[activity.id] = lasFin;
        }

        else if (targetActivityId.IsSome)
        {
            // While a target is set, no activity is marked as driven by the project finish, and
            // weak criticality comes only from the link flags.
            actTotFltIsDrvbPrjFin.rawArrayUnsafe[activity.id] = false;
            var wc = new WeakCriticality(flt1DrvPrjSta, flt1DrvPrjFin, flt2DrvPrjSta, flt2DrvPrjFin);
            actWeakCrits.rawArrayUnsafe[activity.id] = wc;
            var actType = (ActivityType)(activity.predsOffset_activityType & 7);
            (InstantWithStability, InstantWithStability) logicalDates;
            // A milestone has one date, so it takes the earlier of both logical dates on its own
            // side and MaxValue on the other.
            if (actType == ActivityType.StartMilestone)
                logicalDates = (logLatStrt < logLatFin ? logLatStrt : logLatFin, InstantWithStability.MaxValue);
            else if (actType == ActivityType.FinishMilestone)
                logicalDates = (InstantWithStability.MaxValue, logLatStrt < logLatFin ? logLatStrt : logLatFin);
            else
                logicalDates = (logLatStrt, logLatFin);
            // computeActivityLateDates turns the logical dates into the stored late start and
            // finish.
            var (lactStrt, lactFin) = computeActivityLateDates(activity, cal, logicalDates);
            arlStrtLat.rawArrayUnsafe[activity.id] = lactStrt;
            arlFinLat.rawArrayUnsafe[activity.id] = lactFin;
            // Each float is the working-minute distance on cal from the early date to the late
            // date, or int.MaxValue when the late date is unbounded.
            actStrtTotFlts.rawArrayUnsafe[activity.id] = lactStrt.IsMaxValue ? int.MaxValue : cal.GetWorkingMinutesBetween(erlyStrt, lactStrt.Instant);
            actFinTotFlts.rawArrayUnsafe[activity.id] = lactFin.IsMaxValue ? int.MaxValue : cal.GetWorkingMinutesBetween(erlyFin, lactFin.Instant);
        }

        else
        {
            // This is the distance from this activity's early finish to the project finish, in its
            // working minutes.
            var finToProjFin = cal.GetWorkingMinutesBetween(erlyFin, forwardOutput.projectFinish);
            // Finishing exactly at the project finish also counts as critical on the finish side.
            var flt1Fin = flt1DrvPrjFin || erlyFin == forwardOutput.projectFinish;
            var flt2Fin = flt2DrvPrjFin || erlyFin == forwardOutput.projectFinish;
            actWeakCrits.rawArrayUnsafe[activity.id] = new WeakCriticality(flt1DrvPrjSta, flt1Fin, flt2DrvPrjSta, flt2Fin);
            // Without a target, the project finish, taken as a stable instant, bounds the
            // finish-side logical date.
            var projFin = InstantWithStability.CreateNoMaxValue(forwardOutput.projectFinish, true);
            var actType = (ActivityType)(activity.predsOffset_activityType & 7);
            (InstantWithStability, InstantWithStability) logicalDates;
            // A milestone takes the earliest of logLatStrt, the project finish and logLatFin on
            // its single side.
            if (actType == ActivityType.StartMilestone)
            {
                var strtOrProjFin = logLatStrt < projFin ? logLatStrt : projFin;
                logicalDates = (strtOrProjFin < logLatFin ? strtOrProjFin : logLatFin, InstantWithStability.MaxValue);
            }

            else if (actType == ActivityType.FinishMilestone)
            {
                var strtOrProjFin = logLatStrt < projFin ? logLatStrt : projFin;
                logicalDates = (InstantWithStability.MaxValue, strtOrProjFin < logLatFin ? strtOrProjFin : logLatFin);
            }

            else
                logicalDates = (logLatStrt, projFin < logLatFin ? projFin : logLatFin);
            // The late dates come from the bounded logical dates and are written before the floats
            // derived from them.
            var (lactStrt, lactFin) = computeActivityLateDates(activity, cal, logicalDates);
            arlStrtLat.rawArrayUnsafe[activity.id] = lactStrt;
            arlFinLat.rawArrayUnsafe[activity.id] = lactFin;
            var strtTotFlt = lactStrt.IsMaxValue ? int.MaxValue : cal.GetWorkingMinutesBetween(erlyStrt, lactStrt.Instant);
            var finTotFlt = lactFin.IsMaxValue ? int.MaxValue : cal.GetWorkingMinutesBetween(erlyFin, lactFin.Instant);
            // Finish float is capped at the distance to the project finish. E.g. 960 minutes to
            // project finish and a computed 1440 give 960.
            finTotFlt = finToProjFin < finTotFlt ? finToProjFin : finTotFlt;
            actStrtTotFlts.rawArrayUnsafe[activity.id] = strtTotFlt;
            actFinTotFlts.rawArrayUnsafe[activity.id] = finTotFlt;
            // nf2 is the smaller of the start and finish floats.
            var nf2 = strtTotFlt < finTotFlt ? strtTotFlt : finTotFlt;
            // The activity's float counts as driven by the project finish when that distance is no
            // larger than nf2. E.g. 960 against floats 1000 and 960 gives true.
            actTotFltIsDrvbPrjFin.rawArrayUnsafe[activity.id] = finToProjFin <= nf2;
        }
    }
}
