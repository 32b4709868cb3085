/*
 * Runs the forward pass of the schedule. It walks topoSortedActivityIds from activeActivityOffset
 * to the end and handles only activities whose exists_activityConstraint has its top bit set. For
 * each one it gets logical start and finish dates from one of two helpers, chosen by
 * useProgressOverride. It then fits them to the actual dates or the calendar and applies the
 * activity's constraint. Dates and statuses go into output arrays indexed by activity id, while
 * two running maxima supply output.projectFinish. The pass ends either with ALAP finalization or
 * by copying projectFinish to postALAPProjectFinish.
 */
using System;

namespace Drarotro.Scheduling
{
    public static partial class Engine
    {
        /// <summary>
        /// Output is filled in place. Its arrays are indexed by activity id, so they must hold
        /// every id reached through topoSortedActivityIds. finalizeALAPs decides whether
        /// doALAPFinalizationAlternate runs after the pass.
        /// </summary>
        public static void forwardPassP6<a>(
            bool finalizeALAPs,
            ScheduleInputs<a> schedule,
            ForwardPassOutput output)
        {
            var dataDate = schedule.dataDate;
            output.inputDataDate = dataDate;

            var eses = output.actRemEarlyStarts;
            var efns = output.actRemEarlyFinishes;
            var actStatuses = output.actStatuses;
            var bugTruePDefins = output.trueRemFinishesForActivitiesAffectedByP6Bug;
            // This map is filled during the pass by ShiftedFinishWindow and ComputeP6BugAdjustedWindow.
            // It is cleared first so entries left over from a previous run are not carried forward.
            bugTruePDefins.Clear();

            // Both maxima start at int.MinValue so that any real date wins the first Math.Max, and
            // so that "nothing recorded" can be detected when the project finish is chosen.
            var fwpProjectFinish = int.MinValue;
            var fwpProjectFinishActual = int.MinValue;
            var activeActOffSet = schedule.activeActivityOffset;
            var lastActProcessed = schedule.topoSortedActivityIds.Length - 1;
            // A do-while runs its body once before testing, so this guard is needed. Without it,
            // an offset past the last index would read beyond topoSortedActivityIds.
            if (lastActProcessed >= activeActOffSet)
            {
                do
                {
                    var currentAct = schedule.activities.rawArrayUnsafe[schedule.topoSortedActivityIds[activeActOffSet]];

                    // Only activities with the top bit set are scheduled. The rest leave their
                    // output slots untouched and add nothing to either project finish maximum.
                    if ((currentAct.exists_activityConstraint & int.MinValue) != 0)
                    {
                        var lsfs = schedule.useProgressOverride ?
                            computeLogicalDatesP6ProgressOverride(schedule, currentAct, output) :
                            computeLogicalDatesP6RetainedLogic(schedule, currentAct, output);

                        var esRaw = lsfs.Item1;
                        var efRaw = lsfs.Item2;

                        // The low three bits of predsOffset_activityType hold the activity type.
                        var actType = (Drarotro.ActivityType)(currentAct.predsOffset_activityType & 7);
                        var pc = schedule.calendars.rawArrayUnsafe[currentAct.calendarId];
                        var dur = currentAct.rd;
                        var actFlags = currentAct.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt;

                        int esForward, efForward;
                        // In progress-override mode, a started activity drops its logical start
                        // and keeps only an explicit external early start, and only when flag 2 is
                        // set. A finished activity drops its logical finish. int.MinValue then
                        // means logic sets no lower bound.
                        if (schedule.useProgressOverride)
                        {
                            int esOverride;
                            if (currentAct.actualStartR < int.MaxValue)
                            {
                                if ((actFlags & 2) != 0)
                                {
                                    var externalStart = schedule.activityExternalEarlyStarts[currentAct.id];
                                    esOverride = externalStart.IsExplicit ? externalStart.Date : int.MinValue;
                                }
                                else
                                {
                                    esOverride = int.MinValue;
                                }
                            }
                            else
                            {
                                esOverride = esRaw;
                            }

                            esForward = esOverride;
                            efForward = currentAct.actualFinishR < int.MaxValue ? int.MinValue : efRaw;
                        }
                        else
                        {
                            esForward = esRaw;
                            efForward = efRaw;
                        }

                        int earlyStartFinal_1, earlyFinishFinal_1;
                        // A finish milestone uses one date for both start and finish. Example:
                        // actual finish 300, data date 400 and no logical finish (int.MinValue)
                        // give max(MinValue, min(400, 300)) = 300. An unfinished milestone is held
                        // no earlier than the data date and then moved by
                        // ShiftToNextStartOrFinish.
                        if (actType == Drarotro.ActivityType.FinishMilestone)
                        {
                            var milestoneDate = currentAct.actualFinishR < int.MaxValue ?
                                Math.Max(efForward, Math.Min(dataDate, currentAct.actualFinishR)) :
                                pc.ShiftToNextStartOrFinish(Math.Max(efForward, dataDate));
                            earlyStartFinal_1 = milestoneDate;
                            earlyFinishFinal_1 = milestoneDate;
                        }
                        else
                        {
                            (earlyStartFinal_1, earlyFinishFinal_1) =
                                new ActualOrCalendarWindow(dataDate, esForward, efForward, currentAct, pc, dur, bugTruePDefins).Invoke(null);
                        }

                        int earlyStartFinal, earlyFinishFinal;
                        // Constraints apply only when flag 4 is set and there is no actual start,
                        // so started activities keep the window computed above.
                        if ((actFlags & 4) != 0 && !(currentAct.actualStartR < int.MaxValue))
                        {
                            // The constraint word holds its kind in the low three bits and its
                            // date above them. Masking with int.MaxValue first clears the top bit
                            // tested earlier, so that bit does not leak into the date.
                            var constraintDate = (currentAct.exists_activityConstraint & int.MaxValue) >> 3;
                            switch (currentAct.exists_activityConstraint & 7)
                            {
                                // Kind 1 replaces the window outright, starting at the later of
                                // the constraint date and the data date. The finish is the start
                                // plus the duration in working time, never earlier than the start.
                                // Flag 32 chooses ShiftToNextStartOrFinish over ToRealTimeStart
                                // for placing the start. Example: constraint 100 with data date
                                // 150 starts from 150.
                                case 1:
                                    {
                                        var cd = Math.Max(constraintDate, dataDate);
                                        var esConstrainedToWorkingTime = pc.ToWorkingTime(cd);
                                        var esAdjusted = (actFlags & 32) != 0 ?
                                            pc.ShiftToNextStartOrFinish(cd) :
                                            pc.ToRealTimeStart(esConstrainedToWorkingTime);
                                        var efAdjusted = Math.Max(esAdjusted, pc.ToRealTimeFinish(esConstrainedToWorkingTime + dur));

                                        earlyStartFinal = esAdjusted;
                                        earlyFinishFinal = efAdjusted;
                                        break;
                                    }

                                // Kind 2 also overrides the logical window. A milestone moves to
                                // the later of the constraint and data dates, while other
                                // activities take the window DataDateWindow builds from the
                                // constraint date.
                                case 2:
                                    if (actType == Drarotro.ActivityType.FinishMilestone)
                                    {
                                        var newSDC = pc.ShiftToNextStartOrFinish(Math.Max(constraintDate, dataDate));
                                        earlyStartFinal = newSDC;
                                        earlyFinishFinal = newSDC;
                                    }
                                    else
                                    {
                                        (earlyStartFinal, earlyFinishFinal) =
                                            new DataDateWindow(dataDate, currentAct, pc, dur, false, constraintDate).Invoke(null);
                                    }
                                    break;

                                case 3:
                                    // Kind 3 moves the window only when the constraint date is
                                    // later than the start found above, placing start and finish
                                    // as kind 1 does. Otherwise the earlier result stands.
                                    if (constraintDate > earlyStartFinal_1)
                                    {
                                        var foDate = Math.Max(constraintDate, dataDate);
                                        var foConstrainedToWorkingTime = pc.ToWorkingTime(foDate);
                                        var esAdjusted = (actFlags & 32) != 0 ?
                                            pc.ShiftToNextStartOrFinish(foDate) :
                                            pc.ToRealTimeStart(foConstrainedToWorkingTime);
                                        var efAdjusted = Math.Max(esAdjusted, pc.ToRealTimeFinish(foConstrainedToWorkingTime + dur));

                                        earlyStartFinal = esAdjusted;
                                        earlyFinishFinal = efAdjusted;
                                    }
                                    else
                                    {
                                        earlyStartFinal = earlyStartFinal_1;
                                        earlyFinishFinal = earlyFinishFinal_1;
                                    }
                                    break;

                                case 4:
                                    {
                                        // Kind 4 works backward from the constraint date: the
                                        // start is the constraint's working time minus the
                                        // duration. The resulting window is used only if its
                                        // finish is later than the finish found above.
                                        var esMfoConstrainedToWorkingTime = pc.ToWorkingTime(constraintDate);
                                        int esAdjusted;
                                        if (actType == Drarotro.ActivityType.FinishMilestone)
                                        {
                                            esAdjusted = pc.ShiftToNextStartOrFinish(constraintDate);
                                        }
                                        else
                                        {
                                            var startWorkingTime = esMfoConstrainedToWorkingTime - dur;
                                            // This clamps a start that would fall before working
                                            // time zero. Example: a constraint at working time 40
                                            // with duration 60 gives -20, so the start becomes 0.
                                            if (startWorkingTime < 0)
                                            {
                                                esAdjusted = 0;
                                            }
                                            else if ((actFlags & 32) != 0)
                                            {
                                                esAdjusted = pc.ToRealTimeFinish(startWorkingTime);
                                            }
                                            else
                                            {
                                                esAdjusted = pc.ToRealTimeStart(startWorkingTime);
                                            }
                                        }

                                        // The finish is the constraint's working time placed as a
                                        // real-time finish, kept no earlier than the start.
                                        var efAdjusted = Math.Max(esAdjusted, pc.ToRealTimeFinish(esMfoConstrainedToWorkingTime));

                                        if (efAdjusted > earlyFinishFinal_1)
                                        {
                                            earlyStartFinal = esAdjusted;
                                            earlyFinishFinal = efAdjusted;
                                        }
                                        else
                                        {
                                            earlyStartFinal = earlyStartFinal_1;
                                            earlyFinishFinal = earlyFinishFinal_1;
                                        }
                                        break;
                                    }

                                default:
                                    earlyStartFinal = earlyStartFinal_1;
                                    earlyFinishFinal = earlyFinishFinal_1;
                                    break;
                            }
                        }
                        else
                        {
                            earlyStartFinal = earlyStartFinal_1;
                            earlyFinishFinal = earlyFinishFinal_1;
                        }

                        eses.rawArrayUnsafe[currentAct.id] = earlyStartFinal;
                        efns.rawArrayUnsafe[currentAct.id] = earlyFinishFinal;

                        // A completed activity adds its actual finish to its own maximum, and its
                        // early finish is not counted. Any other activity adds earlyFinishFinal,
                        // and its status depends on whether it has an actual start.
                        if (currentAct.actualFinishR < int.MaxValue)
                        {
                            actStatuses.rawArrayUnsafe[currentAct.id] = ActivityStatus.Complete;
                            fwpProjectFinishActual = Math.Max(fwpProjectFinishActual, currentAct.actualFinishR);
                        }
                        else
                        {
                            actStatuses.rawArrayUnsafe[currentAct.id] =
                                currentAct.actualStartR < int.MaxValue ? ActivityStatus.InProgress : ActivityStatus.Unstarted;
                            fwpProjectFinish = Math.Max(fwpProjectFinish, earlyFinishFinal);
                        }
                    }

                    activeActOffSet++;
                } while (activeActOffSet != lastActProcessed + 1);
            }

            // Unfinished work sets the project finish when there is any. Failing that, the latest
            // actual finish is used, and if nothing was processed, the data date. Example:
            // unfinished finishes 500 and 620 plus an actual finish of 700 give 620.
            output.projectFinish = fwpProjectFinish != int.MinValue ? fwpProjectFinish :
                fwpProjectFinishActual != int.MinValue ? fwpProjectFinishActual : dataDate;

            // With ALAP finalization the method returns straight after it, so
            // postALAPProjectFinish is not copied from projectFinish here.
            if (finalizeALAPs)
            {
                doALAPFinalizationAlternate(schedule, false, emptyActIdsSet, output);
                return;
            }

            // Without ALAP finalization, the post-ALAP finish is simply the forward-pass finish.
            output.postALAPProjectFinish = output.projectFinish;
        }
    }
}
