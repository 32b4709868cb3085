/*
 * Builds the inputs and pass outputs for a virtual schedule network, in which every virtual
 * activity is a real activity, a relationship lag, or a date such as a constraint, an external
 * early start or a resume date. The first loop walks the virtual activity descriptions and turns
 * each one into an ActivityInputs record plus three forward-pass dates, which go into parallel
 * arrays indexed by the virtual position. Lag activities take their actual and remaining dates
 * from the current forward pass and, when an earlier result is passed in, from the lag activity at
 * the same position in that result. The second loop fills a driving flag for each virtual
 * relationship. Real relationships copy it from the backward pass, and the rest compare a date
 * with the successor's date. Both sets of outputs are then packed, with the data date and the
 * calendars and lags from the inputs, into one result.
 */
using System;
using Microsoft.FSharp.Core;
using Drarotro;
using Drarotro.Scheduling;
using static Drarotro.Scheduling.Calendars;
using UtilFs;
using UtilFs.Collections;

namespace Da.Arrows
{
    public static partial class Core
    {
        /// <summary>
        /// Returns the virtual inputs and outputs for one calculated schedule. When prev is present
        /// it holds the earlier project data date, the inputs used then and the result built then,
        /// so lag progress can carry over between runs.
        /// </summary>
        public static VirtualScheduleInputsOutputs
            createVirtualInputsAndOutputs
                <a, b, c>
                (Types.UnifiedSchedule<a> unifiedSchedule, Types.VirtualNetworkSnapshot virtualNetworkSnapshot,
                ScheduleInputs<b> inputs, ScheduleCalculationOutputs outputs,
                FSharpValueOption<Tuple<int, ScheduleInputs<c>, VirtualScheduleInputsOutputs>> prev)
        {
            // Each description word keeps the raw index in its low 24 bits and the kind in the
            // bits above; for example a word of (1 << 24) | 5 is kind 1 with raw index 5.
            const int rawIndexMask = 16777215;
            var network = unifiedSchedule.virtualNetwork;
            // These four arrays are filled in step at index u by the first loop, one slot per
            // virtual activity.
            var activities = new ActivityInputs[network.numActivities];
            var logicalEarlyStarts = new TypedIndexArray<int>(new int[network.numActivities]);
            var remEarlyStarts = new TypedIndexArray<int>(new int[network.numActivities]);
            var remEarlyFinishes = new TypedIndexArray<int>(new int[network.numActivities]);
            // Template for slots that are not real activities: id -1 and int.MaxValue in both
            // actual dates, which the code below reads as "no actual start" and "no actual
            // finish".
            var model = new ActivityInputs(-1, 0, 0, 0, 0, 0, int.MaxValue, int.MaxValue, (byte)0);
            // Clears the sign bit of the constraint word. The sign bit is what marks a lag
            // activity made by case 1, so the template must never pass the check made on an
            // earlier result.
            model.exists_activityConstraint = model.exists_activityConstraint & int.MaxValue;
            var icacs = inputs.activities;
            var actLogicalEarlyStarts = outputs.forwardPass.actLogicalEarlyStarts;
            var actRemEarlyStarts = outputs.forwardPass.actRemEarlyStarts;
            var actRemEarlyFinishes = outputs.forwardPass.actRemEarlyFinishes;
            var vActs = network.activityDescriptions;
            for (var u = 0; u < vActs.rawArrayUnsafe.Length; ++u)
            {
                var vAct = vActs.rawArrayUnsafe[u];
                // Selects the record this virtual activity stands for: an activity index for kinds
                // 0, 2, 3 and 4, or a relationship index for kind 1.
                var rawIndex = vAct._word & rawIndexMask;
                Tuple<ActivityInputs, int, int, int> patternInput_467;
                // Kind 0 is a real activity, 1 a relationship lag, 2 an activity constraint, 3 an
                // external early start and 4 a resume date; any other kind throws.
                switch (vAct._word >> 24)
                {
                    case 0:
                    {
                        // A real activity keeps its own fields and takes its three forward-pass
                        // dates from the same raw index.
                        var actInputs = icacs.rawArrayUnsafe[rawIndex];
                        patternInput_467 = new Tuple<ActivityInputs, int, int, int>(
                            new ActivityInputs(actInputs.id, actInputs.calendarId, actInputs.predsOffset_activityType,
                                actInputs.succsOffset, actInputs.exists_activityConstraint, actInputs.rd,
                                actInputs.actualStartR, actInputs.actualFinishR,
                                actInputs.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt),
                            actLogicalEarlyStarts.rawArrayUnsafe[rawIndex],
                            actRemEarlyStarts.rawArrayUnsafe[rawIndex],
                            actRemEarlyFinishes.rawArrayUnsafe[rawIndex]);
                        break;
                    }
                    case 1:
                    {
                        // The relationship index also selects the lag, the remaining lag and the
                        // driving date, because those arrays are indexed per relationship.
                        var rawRel = rawIndex;
                        var rel = inputs.predecessorRelationships.rawArrayUnsafe[rawRel];
                        var pred = inputs.activities.rawArrayUnsafe[rel.relatedId];
                        var lag = inputs.lags.rawArrayUnsafe[rawRel];
                        var remLag = inputs.remLags.rawArrayUnsafe[rawRel];
                        var drivingEarlyDates = outputs.forwardPass.relDrivingDates;
                        ActivityInputs cprel;
                        int relHardPrevProjDataDate, remLag_cprel, lag_cprel, dataDate_cprel;
                        // The "_cprel" values describe this lag as it stood in the earlier run,
                        // and feed the checks below that decide whether earlier progress can be
                        // reused.
                        if (prev.IsSome)
                        {
                            var value = prev.Value;
                            var prevProjDataDate = value.Item1;
                            var compatCheck = value.Item2;
                            var firstVinpOut = value.Item3;
                            // Reads the earlier result at the same position u, which assumes the
                            // earlier virtual network kept the same order of virtual activities.
                            var prevAct = firstVinpOut.activities.activities[u];
                            // The sign bit is set only on lag activities built by case 1. Only
                            // then are the earlier lag, remaining lag and dates taken from that
                            // result.
                            if ((prevAct.exists_activityConstraint & int.MinValue) != 0)
                            {
                                lag_cprel = compatCheck.lags.rawArrayUnsafe[rawRel];
                                remLag_cprel = compatCheck.remLags.rawArrayUnsafe[rawRel];
                                cprel = prevAct;
                                dataDate_cprel = compatCheck.dataDate;
                                relHardPrevProjDataDate = prevProjDataDate;
                            }
                            else
                            {
                                // The slot in the earlier result was not a lag. The template
                                // carries no actual dates, so knownMinDir and knownMaxDir below
                                // come out as int.MaxValue and nothing earlier is reused.
                                lag_cprel = 0;
                                remLag_cprel = 0;
                                cprel = model;
                                dataDate_cprel = compatCheck.dataDate;
                                relHardPrevProjDataDate = prevProjDataDate;
                            }
                        }
                        else
                        {
                            // With no earlier run, the earlier lag equals the current one and the
                            // template again yields no known dates. A positive lag then ends in
                            // the final else branch, since remLag_cprel can only be positive when
                            // remLag is too.
                            lag_cprel = lag;
                            remLag_cprel = remLag;
                            cprel = model;
                            dataDate_cprel = inputs.dataDate;
                            relHardPrevProjDataDate = 0;
                        }

                        // Any relationship whose top bit is clear or whose next bit is set, or
                        // whose lag is zero, gets no lag activity. Its slot holds the template
                        // with int.MinValue for all three dates.
                        if ((rel.exists_ignored_hasLag_unused_isFinal_relType_id & unchecked((int)0xC0000000)) !=
                            int.MinValue || lag == 0)
                        {
                            patternInput_467 = new Tuple<ActivityInputs, int, int, int>(model,
                                int.MinValue, int.MinValue, int.MinValue);
                            break;
                        }

                        int ucrprelIndex;
                        ProcessedCalendar ucrprel;
                        // Chooses the calendar that measures the lag, along with the calendar
                        // index that will be stored on the new lag activity.
                        switch (inputs.lagCalendarMode)
                        {
                            case LagCalendarMode.UnchangedCalendarMode:
                            {
                                ucrprelIndex = pred.calendarId;
                                ucrprel = inputs.calendars.rawArrayUnsafe[pred.calendarId];
                                break;
                            }
                            case LagCalendarMode.PredecessorCalendarMode:
                            {
                                // This mode is the successor's calendar (the engine's getLagCalendar).
                                var ucrpred = inputs.activities.rawArrayUnsafe[
                                    unifiedSchedule.network.unifiedRels.rawArrayUnsafe[rawRel].succActId].calendarId;
                                ucrprelIndex = ucrpred;
                                ucrprel = inputs.calendars.rawArrayUnsafe[ucrpred];
                                break;
                            }
                            case LagCalendarMode.StandardCalendarMode:
                            {
                                // The 24-hour calendar is stored under the schedule's dummy
                                // calendar id, so the lag activity still carries a calendar index.
                                ucrprelIndex = unifiedSchedule.calendars.dummyCalendarId;
                                ucrprel = inputs.calendar24hr;
                                break;
                            }
                            case LagCalendarMode.DefaultCalendarMode:
                            {
                                // Default mode reads projectDefaultCalId.Value, so it needs a
                                // project default calendar to be set.
                                ucrprelIndex = inputs.projectDefaultCalId.Value;
                                ucrprel = inputs.calendars.rawArrayUnsafe[inputs.projectDefaultCalId.Value];
                                break;
                            }
                            default:
                                throw new Exception("impossible");
                        }

                        // The relationship type sits in bits 25 and 26 of the same word.
                        var relType = (RelationshipType)((rel.exists_ignored_hasLag_unused_isFinal_relType_id >> 25) & 3);
                        // For FS and FF the lag is driven by the predecessor's finish, and for the
                        // other types by its start. The actual date chosen here is the one that
                        // tells whether the lag can have started.
                        var predFinishDriven = relType == RelationshipType.FS || relType == RelationshipType.FF;
                        bool vpredHasAct_cr;
                        int predActualDate;
                        if (predFinishDriven)
                        {
                            vpredHasAct_cr = pred.actualFinishR < int.MaxValue;
                            predActualDate = pred.actualFinishR;
                        }
                        else
                        {
                            vpredHasAct_cr = pred.actualStartR < int.MaxValue;
                            predActualDate = pred.actualStartR;
                        }

                        // The predecessor's actual start clamped to the current data date, or
                        // int.MaxValue if it has not started.
                        var vpredKnownMinDirSpot = pred.actualStartR < int.MaxValue
                            ? Math.Min(inputs.dataDate, pred.actualStartR)
                            : int.MaxValue;
                        // Earlier-run start and finish of this lag, each clamped to the earlier
                        // data date. They stay int.MaxValue when the earlier lag had no such
                        // actual, and are reused only when the lag value did not change.
                        var knownMinDir = cprel.actualStartR < int.MaxValue
                            ? Math.Min(dataDate_cprel, cprel.actualStartR)
                            : int.MaxValue;
                        var knownMaxDir = cprel.actualFinishR < int.MaxValue
                            ? Math.Min(dataDate_cprel, cprel.actualFinishR)
                            : int.MaxValue;

                        int vStart, vFinish, vRemDur, vLogicalStart, vRemStart, vRemFinish;
                        bool flagFuture, flagAnchored;
                        // A positive lag runs after the predecessor's driving date. A negative
                        // lag, reached in the else branch, runs before it, since zero lags were
                        // already left out above.
                        if (lag > 0)
                        {
                            int vpredMinDir_CR;
                            // The driving date is the predecessor's remaining early finish for
                            // finish-driven types. For start-driven types it is its clamped actual
                            // start when retained logic is ignored for SS, and otherwise its
                            // remaining early start.
                            if (predFinishDriven)
                            {
                                vpredMinDir_CR = actRemEarlyFinishes.rawArrayUnsafe[pred.id];
                            }
                            else if (pred.actualStartR < int.MaxValue && inputs.ignoreRetainedLogicForStartToStart)
                            {
                                vpredMinDir_CR = vpredKnownMinDirSpot;
                            }
                            else
                            {
                                vpredMinDir_CR = actRemEarlyStarts.rawArrayUnsafe[pred.id];
                            }

                            int lagStart, lagFinish, lagRemDur, lagRemStart;
                            // The predecessor has no actual on its driving end, so the lag has not
                            // begun: no actual dates, the whole remaining lag left, and a
                            // remaining start at the driving date moved onto working time.
                            if (!vpredHasAct_cr)
                            {
                                lagStart = int.MaxValue;
                                lagFinish = int.MaxValue;
                                lagRemDur = remLag;
                                lagRemStart = ucrprel.ToRealTimeStart(ucrprel.ToWorkingTime(vpredMinDir_CR));
                            }
                            else if (remLag > 0)
                            {
                                if (knownMinDir < int.MaxValue && lag == lag_cprel)
                                    lagStart = knownMinDir;
                                else if (ucrprel.GetWorkingMinutesBetween(predActualDate, inputs.dataDate) > 0)
                                    lagStart = ucrprel.ToRealTimeStart(ucrprel.ToWorkingTime(predActualDate));
                                else
                                    lagStart = int.MaxValue;
                                lagFinish = int.MaxValue;
                                lagRemDur = remLag;
                                lagRemStart = ucrprel.ToRealTimeStart(
                                    ucrprel.ToWorkingTime(Math.Max(inputs.dataDate, vpredMinDir_CR)));
                            }
                            else if (remLag_cprel > 0)
                            {
                                var wtLagStart = Math.Max(ucrprel.ToWorkingTime(dataDate_cprel),
                                    ucrprel.ToWorkingTime(vpredMinDir_CR));
                                if (lag == lag_cprel)
                                {
                                    if (knownMinDir < int.MaxValue)
                                    {
                                        // Example: with wtLagStart at 1000 working minutes and 120
                                        // remaining earlier, the lag ends at the real finish time
                                        // of 1120. The result is clamped to lie between the known
                                        // start and the data date.
                                        var lagEnd = ucrprel.ToRealTimeFinish(wtLagStart + remLag_cprel);
                                        lagStart = knownMinDir;
                                        lagFinish = Math.Min(Math.Max(knownMinDir, lagEnd), inputs.dataDate);
                                    }
                                    else
                                    {
                                        lagStart = Math.Min(inputs.dataDate, ucrprel.ToRealTimeStart(wtLagStart));
                                        lagFinish = Math.Min(inputs.dataDate,
                                            ucrprel.ToRealTimeFinish(wtLagStart + remLag_cprel));
                                    }

                                    lagRemDur = 0;
                                    lagRemStart = vpredMinDir_CR;
                                }
                                else
                                {
                                    var wtActual = ucrprel.ToWorkingTime(predActualDate);
                                    lagStart = Math.Min(inputs.dataDate, ucrprel.ToRealTimeStart(wtActual));
                                    lagFinish = Math.Min(inputs.dataDate, ucrprel.ToRealTimeFinish(wtActual + lag));
                                    lagRemDur = 0;
                                    lagRemStart = Math.Max(vpredMinDir_CR, lagStart);
                                }
                            }
                            else if (lag == lag_cprel && knownMaxDir < int.MaxValue)
                            {
                                lagStart = knownMinDir;
                                lagFinish = knownMaxDir;
                                lagRemDur = 0;
                                lagRemStart = vpredMinDir_CR;
                            }
                            else
                            {
                                var wtActual = ucrprel.ToWorkingTime(predActualDate);
                                lagStart = Math.Min(inputs.dataDate, ucrprel.ToRealTimeStart(wtActual));
                                lagFinish = Math.Min(inputs.dataDate, ucrprel.ToRealTimeFinish(wtActual + lag));
                                lagRemDur = 0;
                                lagRemStart = Math.Max(vpredMinDir_CR, lagStart);
                            }

                            var projectFinish = outputs.forwardPass.projectFinish;
                            vStart = lagStart;
                            // int.MaxValue still means "not finished" and is kept; any real finish
                            // is capped at the project finish.
                            vFinish = lagFinish == int.MaxValue ? int.MaxValue : Math.Min(projectFinish, lagFinish);
                            vRemDur = lagRemDur;
                            vLogicalStart = vpredMinDir_CR;
                            vRemStart = lagRemStart;
                            // The remaining finish is the relationship's driving date capped at
                            // the project finish, but never earlier than the remaining start.
                            vRemFinish = Math.Max(lagRemStart,
                                Math.Min(projectFinish, drivingEarlyDates.rawArrayUnsafe[rawRel]));
                            flagFuture = false;
                            flagAnchored = false;
                        }
                        else
                        {
                            // For a negative lag with a start-driven predecessor that has started,
                            // the driving date is the later of its clamped actual start and its
                            // logical early start.
                            int vpredMinDir_RS;
                            if (predFinishDriven)
                            {
                                vpredMinDir_RS = actRemEarlyFinishes.rawArrayUnsafe[pred.id];
                            }
                            else if (pred.actualStartR < int.MaxValue)
                            {
                                vpredMinDir_RS = Math.Max(vpredKnownMinDirSpot,
                                    actLogicalEarlyStarts.rawArrayUnsafe[pred.id]);
                            }
                            else
                            {
                                vpredMinDir_RS = actRemEarlyStarts.rawArrayUnsafe[pred.id];
                            }

                            var wtvpredMinDir = ucrprel.ToWorkingTime(vpredMinDir_RS);
                            // The lag window runs from the driving date plus the negative lag up
                            // to the driving date. Example: a driving time of 1000 working minutes
                            // with a lag of -60 gives a start at the real time of 940. The
                            // PotentialNegative conversions are used because this sum can fall
                            // below zero.
                            var lagStart = ucrprel.ToRealTimeStartForPotentialNegative(wtvpredMinDir + lag);
                            // A negative lag activity never has a logical early start;
                            // int.MinValue fills that slot.
                            vLogicalStart = int.MinValue;
                            if (!vpredHasAct_cr)
                            {
                                // The window end is never set before the earlier project data
                                // date, which is 0 when there was no earlier run.
                                var lagFinish = Math.Max(relHardPrevProjDataDate,
                                    ucrprel.ToRealTimeFinishForPotentialNegative(wtvpredMinDir));
                                // The lag counts as started if its window opens before the data
                                // date or closes exactly on it. A negative start time is raised to
                                // 0.
                                vStart = (lagStart < inputs.dataDate || lagFinish == inputs.dataDate)
                                    ? Math.Max(0, lagStart)
                                    : int.MaxValue;
                                vFinish = lagFinish <= inputs.dataDate ? lagFinish : int.MaxValue;
                                if (lagFinish <= inputs.dataDate)
                                {
                                    vRemDur = 0;
                                    vRemStart = vStart;
                                }
                                else if (lagStart < inputs.dataDate)
                                {
                                    var wtDataDate = ucrprel.ToWorkingTime(inputs.dataDate);
                                    vRemDur = wtvpredMinDir - wtDataDate;
                                    vRemStart = ucrprel.ToRealTimeStart(wtDataDate);
                                }
                                else
                                {
                                    // The window lies wholly after the data date, so the full
                                    // span, -lag, remains.
                                    vRemDur = -lag;
                                    vRemStart = lagStart;
                                }

                                vRemFinish = Math.Max(vpredMinDir_RS, lagFinish);
                                flagFuture = false;
                                flagAnchored = true;
                            }
                            else if (inputs.dataDate < vpredMinDir_RS)
                            {
                                vStart = int.MaxValue;
                                vFinish = int.MaxValue;
                                vRemDur = 0;
                                vRemStart = vpredMinDir_RS;
                                vRemFinish = vpredMinDir_RS;
                                flagFuture = true;
                                flagAnchored = false;
                            }
                            else if (knownMaxDir < int.MaxValue)
                            {
                                vStart = knownMinDir;
                                vFinish = knownMaxDir;
                                vRemDur = 0;
                                vRemStart = vpredMinDir_RS;
                                vRemFinish = vpredMinDir_RS;
                                flagFuture = false;
                                flagAnchored = true;
                            }
                            else if ((cprel.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt &
                                      64) != 0)
                            {
                                vStart = vpredMinDir_RS;
                                vFinish = vpredMinDir_RS;
                                vRemDur = 0;
                                vRemStart = vpredMinDir_RS;
                                vRemFinish = vpredMinDir_RS;
                                flagFuture = false;
                                flagAnchored = false;
                            }
                            else
                            {
                                var lagFinish = Math.Max(relHardPrevProjDataDate,
                                    ucrprel.ToRealTimeFinishForPotentialNegative(wtvpredMinDir));
                                vStart = Math.Max(0, lagStart);
                                vFinish = lagFinish;
                                vRemDur = 0;
                                vRemStart = vpredMinDir_RS;
                                vRemFinish = Math.Max(vpredMinDir_RS, lagFinish);
                                flagFuture = false;
                                flagAnchored = true;
                            }
                        }

                        // The lag activity carries the chosen calendar index, the remaining
                        // duration as rd, and vStart and vFinish as its actual start and finish.
                        var newAct = new ActivityInputs(-1, ucrprelIndex, 0, 0, 0, vRemDur, vStart, vFinish, (byte)0);
                        // The sign bit marks this record as a lag activity, which is what the
                        // check on an earlier result looks for.
                        newAct.exists_activityConstraint = newAct.exists_activityConstraint | int.MinValue;
                        var flags = newAct.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt;
                        // flagFuture owns bit 64 and flagAnchored bit 128, and each is set or
                        // cleared explicitly.
                        flags = (byte)(flagFuture ? flags | 64 : flags & 191);
                        flags = (byte)(flagAnchored ? flags | 128 : flags & 127);
                        newAct.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt = flags;
                        patternInput_467 = new Tuple<ActivityInputs, int, int, int>(newAct, vLogicalStart, vRemStart,
                            vRemFinish);
                        break;
                    }
                    case 2:
                    {
                        var act = inputs.activities.rawArrayUnsafe[rawIndex];
                        var itemString = $"vAct for constraint on act {rawIndex}";
                        // The constraint type is in the low three bits, and the constraint date in
                        // bits 3 to 30 of the word with its sign bit cleared.
                        var constraintType = act.exists_activityConstraint & 7;
                        var constraintDate = (act.exists_activityConstraint & int.MaxValue) >> 3;
                        int date;
                        // For constraint types 1 and 2 on an activity that has started, the date
                        // is brought back to the data date if it is later.
                        if ((constraintType == 1 || constraintType == 2) && act.actualStartR < int.MaxValue)
                            date = Math.Min(constraintDate, inputs.dataDate);
                        else
                            date = constraintDate;
                        // The date and a label for the item are handed to buildConstraintInputs,
                        // which also gets the earlier run and the template.
                        patternInput_467 = buildConstraintInputs<a, b, c, string>(unifiedSchedule, inputs, prev, model, u, date, itemString);
                        break;
                    }
                    case 3:
                    {
                        var externalEarlyStart = General.tryFind<int, ExternalEarlyStartDate>(
                            inputs.activityExternalEarlyStarts, rawIndex);
                        // An activity with no external early start entry gets date 0.
                        var date = externalEarlyStart.IsSome ? externalEarlyStart.Value.Date : 0;
                        patternInput_467 = buildConstraintInputs<a, b, c, string>(unifiedSchedule, inputs, prev, model, u, date,
                            $"vAct for external early start on act {rawIndex}");
                        break;
                    }
                    case 4:
                    {
                        var suspendResume = General.tryFind<int, ValueTuple<int, int>>(
                            inputs.activitySuspendResumeDates, rawIndex);
                        // The resume date is the second item. It falls back to 0 when there is no
                        // entry or when that item holds int.MinValue.
                        var date = suspendResume.IsSome && suspendResume.Value.Item2 != int.MinValue
                            ? suspendResume.Value.Item2
                            : 0;
                        patternInput_467 = buildConstraintInputs<a, b, c, string>(unifiedSchedule, inputs, prev, model, u, date,
                            $"vAct for resume date on act {rawIndex}");
                        break;
                    }
                    default:
                        throw new Exception("impossible");
                }

                // Unpacks the chosen tuple into the four parallel arrays at the same virtual index
                // u.
                activities[u] = patternInput_467.Item1;
                logicalEarlyStarts.rawArrayUnsafe[u] = patternInput_467.Item2;
                remEarlyStarts.rawArrayUnsafe[u] = patternInput_467.Item3;
                remEarlyFinishes.rawArrayUnsafe[u] = patternInput_467.Item4;
            }

            // The project finish comes straight from the real forward pass; only the per-activity
            // arrays are virtual.
            var forwardOutputs = new VirtualForwardPassOutputs(outputs.forwardPass.projectFinish, logicalEarlyStarts,
                remEarlyStarts, remEarlyFinishes);
            var segmentDatesReviewCasesIsDriving = new TypedIndexArray<bool>(new bool[network.numRelationships]);
            var rels = network.predRels;
            // Relationships are visited by index r, which is also their slot in the driving flag
            // array.
            for (var r = 0; r < rels.rawArrayUnsafe.Length; ++r)
            {
                var vrel = rels.rawArrayUnsafe[r];
                // A non-negative globalId points at a real relationship, whose driving flag the
                // backward pass already holds.
                if (vrel.globalId >= 0)
                {
                    segmentDatesReviewCasesIsDriving.rawArrayUnsafe[r] =
                        outputs.backwardPass.relIsDriving.rawArrayUnsafe[vrel.globalId];
                }
                else
                {
                    // A relationship without a global id links a date-kind virtual predecessor to
                    // its successor activity, and it is tested on the successor's own calendar.
                    var vAct = network.activityDescriptions.rawArrayUnsafe[vrel.succActId];
                    var rawAct = vAct._word & rawIndexMask;
                    var act = inputs.activities.rawArrayUnsafe[rawAct];
                    var scheduleCal = inputs.calendars.rawArrayUnsafe[act.calendarId];
                    var vpred = network.activityDescriptions.rawArrayUnsafe[vrel.predActId];
                    bool rhs;
                    // Subtracting 2 maps the constraint, external early start and resume kinds to
                    // cases 0, 1 and 2; a predecessor of any other kind throws.
                    switch ((vpred._word >> 24) - 2)
                    {
                        case 0:
                        {
                            var constraintDate = (act.exists_activityConstraint & int.MaxValue) >> 3;
                            // For FS and SS the successor's start is compared, and for other types
                            // its finish. In each case the actual date is used if present,
                            // otherwise the remaining early date.
                            if (vrel.relType == RelationshipType.FS || vrel.relType == RelationshipType.SS)
                            {
                                var succDate = act.actualStartR < int.MaxValue
                                    ? act.actualStartR
                                    : actRemEarlyStarts.rawArrayUnsafe[act.id];
                                // The relationship is driving when no working minutes lie from the
                                // constraint date to the successor date, that is, when the
                                // successor sits at or before the date on its calendar.
                                rhs = scheduleCal.GetWorkingMinutesBetween(constraintDate, succDate) <= 0;
                            }
                            else
                            {
                                var succDate = act.actualFinishR < int.MaxValue
                                    ? act.actualFinishR
                                    : actRemEarlyFinishes.rawArrayUnsafe[act.id];
                                rhs = scheduleCal.GetWorkingMinutesBetween(constraintDate, succDate) <= 0;
                            }

                            break;
                        }
                        case 1:
                        {
                            var externalEarlyStart = General.tryFind<int, ExternalEarlyStartDate>(
                                inputs.activityExternalEarlyStarts, rawAct);
                            // This uses the same fallback to 0 as the first loop, so both loops
                            // read the same date for this kind.
                            var de = externalEarlyStart.IsSome ? externalEarlyStart.Value.Date : 0;
                            var succDate = act.actualStartR < int.MaxValue
                                ? act.actualStartR
                                : actRemEarlyStarts.rawArrayUnsafe[act.id];
                            // Driving when the successor's start is not later in working time than
                            // the external early start.
                            rhs = scheduleCal.GetWorkingMinutesBetween(de, succDate) <= 0;
                            break;
                        }
                        case 2:
                        {
                            var suspendResume = General.tryFind<int, ValueTuple<int, int>>(
                                inputs.activitySuspendResumeDates, rawAct);
                            // The resume date uses the same rule as case 4 of the first loop: 0
                            // when there is no entry or the second item is int.MinValue.
                            var de = suspendResume.IsSome && suspendResume.Value.Item2 != int.MinValue
                                ? suspendResume.Value.Item2
                                : 0;
                            var succDate = act.actualStartR < int.MaxValue
                                ? act.actualStartR
                                : actRemEarlyStarts.rawArrayUnsafe[act.id];
                            rhs = scheduleCal.GetWorkingMinutesBetween(de, succDate) <= 0;
                            break;
                        }
                        default:
                            throw new Exception("impossible");
                    }

                    segmentDatesReviewCasesIsDriving.rawArrayUnsafe[r] = rhs;
                }
            }

            var backwardOutputs = new VirtualBackwardPassOutputs(segmentDatesReviewCasesIsDriving);
            // The result keeps the current data date, so a later call can pass it back in as the
            // earlier project data date in prev.
            return new VirtualScheduleInputsOutputs(inputs.dataDate, virtualNetworkSnapshot, new VirtualActivities(activities),
                TIArray.copy(inputs.calendars), TIArray.copy(inputs.lags), forwardOutputs, backwardOutputs,
                inputs.useProgressOverride,
                inputs.ignoreRetainedLogicForStartToStart);
        }
    }
}
