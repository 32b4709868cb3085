/*
 * Compares two schedule snapshots of one dataset and turns each difference into typed events,
 * which are returned together in a DiffedSnapshots value. Arrays for calendars, activities, WBS
 * nodes and relationships are walked by index, so index i in the before snapshot must mean the
 * same item as index i in the after snapshot. Changed actual starts and finishes are sorted into
 * events by where they fall relative to the period from the before data date to the after data
 * date. External predecessor and successor links are paired by an exact key with a looser fallback
 * key. The predecessor pass fills two per-activity lookups that the external early start pass
 * reads later, so those passes must keep their order.
 */
using Da.Shared;
using Microsoft.Collections.Extensions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Drarotro;
using Drarotro.Scheduling;
using static Da.Types;
using UtilFs;
using UtilFs.Collections;
using static Da.ScheduleStructure;
using static UtilFs.General;
namespace Da
{
    public static partial class DelayCalculation
    {
        /// <summary>
        /// treatIrregularActualsAsProgress decides how changed actual dates are handled, except for
        /// a first start or finish inside the period. When it is true they become irregular,
        /// prospective or flagged started and finished events. When it is false they are only
        /// reported as improperly changed. id and both snapshots are copied unchanged into the
        /// result. dataset supplies the base date for constraint mapping, the network for fragnets,
        /// and the relationship identities used by lag events.
        /// </summary>
        internal static DiffedSnapshots diff(bool treatIrregularActualsAsProgress, ScheduleCaching.UnifiedDataset dataset, int id,
            ScheduleSnapshot before, ScheduleSnapshot after)
        {
            // Each list below collects one kind of event. Lists only grow during the comparison,
            // and each is copied to an array only when the result is built at the end.
            var removedActivities = new List<int>();
            var insertedActivities = new List<int>();
            var removedRelationships = new List<int>();
            var insertedRelationships = new List<int>();
            var calendarsEdited = new List<CalendarEditedEvent>();
            var startedActivities = new List<ActivityStartedEvent>();
            var finishedActivities = new List<ActivityFinishedEvent>();
            var irregularActivityStarts = new List<ActivityIrregularStartEvent>();
            var irregularActivityEnds = new List<ActivityIrregularFinishEvent>();
            // The two prospective lists hold irregular actuals dated after new1, or at or after
            // new0 for activities that had no earlier actual of that kind.
            var irregularActivityProspectiveStarts = new List<ActivityIrregularStartEvent>();
            var irregularActivityProspectiveEnds = new List<ActivityIrregularFinishEvent>();
            var calendarsReassigned = new List<ActivityCalendarReassignedEvent>();
            var activityTypesChanged = new List<ActivityTypeChangedEvent>();
            var constraintsChanged = new List<ConstraintChangedEvent>();
            var actualStartsImproperlyChanged = new List<ActualStartImproperlyChangedEvent>();
            var actualFinishesImproperlyChanged = new List<ActualFinishImproperlyChangedEvent>();
            var suspendResumeChanged = new List<SuspendResumeChangedEvent>();
            var externalEarlyStartChanged = new List<ActivityExternalEarlyStartChangedEvent>();
            var externalRelationshipsModified = new List<ActivityExternalPredecessorModifiedEvent>();
            var externalOutgoingRelationshipsModified = new List<ActivityExternalSuccessorModifiedEvent>();
            var wbsNodeChanged = new List<ActivityWbsNodeChangedEvent>();
            var nameChanged = new List<ActivityNameChangedEvent>();
            var lagChanged = new List<LagChangedEvent>();
            var wbsNodesAddedOrRemoved = new List<WbsNodeAddedOrRemovedEvent>();
            var wbsNodeNamesChanged = new List<WbsNodeNameChangedEvent>();
            var forecastDurationsChanged = new List<ForecastDurationChangedEvent>();
            // The dataset's base date, not either snapshot's data date, is the reference used when
            // both constraint values are mapped for a ConstraintChangedEvent.
            var snapshotDate = dataset.schedule.baseDate;
            // These arrays are read by activity index. The activity loop runs over the before
            // array's length and reads each after array at the same index, so every after array
            // must be at least as long as its before counterpart or the access throws
            // IndexOutOfRangeException.
            var schBeing = before.activityExists.rawArrayUnsafe;
            var schEnding = after.activityExists.rawArrayUnsafe;
            var calBeing = before.activityCalendarId.rawArrayUnsafe;
            var calEnding = after.activityCalendarId.rawArrayUnsafe;
            var typBeing = before.activityType.rawArrayUnsafe;
            var typEnding = after.activityType.rawArrayUnsafe;
            var conBeing = before.activityConstraint.rawArrayUnsafe;
            var conEnding = after.activityConstraint.rawArrayUnsafe;
            var sttBeing = before.activityActualStart.rawArrayUnsafe;
            var sttEnding = after.activityActualStart.rawArrayUnsafe;
            var finBeing = before.activityActualFinish.rawArrayUnsafe;
            var finEnding = after.activityActualFinish.rawArrayUnsafe;
            var wbsBeing = before.activityWbsNode.rawArrayUnsafe;
            var wbsEnding = after.activityWbsNode.rawArrayUnsafe;
            var namBeing = before.activityName.rawArrayUnsafe;
            var namEnding = after.activityName.rawArrayUnsafe;


            var beforeCalendars = before.calendarVersion.rawArrayUnsafe;
            var afterCalendars = after.calendarVersion.rawArrayUnsafe;

            // Calendars are matched purely by position. Indexes beyond the before array's length
            // are never looked at, and afterCalendars must be at least as long as beforeCalendars.
            for (var c = 0; c < beforeCalendars.Length; c++)
            {
                var beforeCalendar = beforeCalendars[c];
                var afterCalendar = afterCalendars[c]; 
                // A calendar counts as edited when its version value differs by Equals. The event
                // records the index together with the id and processedId from each side; equal
                // versions produce nothing.
                if (!beforeCalendar.Equals(afterCalendar))
                {
                    calendarsEdited.Add( new CalendarEditedEvent(c*1, beforeCalendars[c].id, beforeCalendars[c].processedId, afterCalendars[c].id, afterCalendars[c].processedId));
                }
            }
            // new0 and new1 bound the progress period, and a date d falls in it when new0 <= d <=
            // new1, both ends included. For example, with new0 = 100 and new1 = 130, an activity
            // with no start before and a start of 110 after gives ActivityStartedEvent(activity,
            // 110, false).
            var new0 = before.dataDate;
            var new1 = after.dataDate;
            // The after snapshot's projectId tags type changes and the improper start and finish
            // events.
            var last = after.projectId;

            // Each index falls into one of four cases by existence: in both snapshots (property
            // diffs and progress), before only (removed), after only (inserted), or neither
            // (skipped without any event).
            for ( var a = 0; a < schBeing.Length; a++)
            {
                var g0 = schBeing[a];
                var g1 = schEnding[a];

                if ( g0 && g1)
                {
                    // This activity exists in both the before and after snapshots, so we need to check for changed properties and events
                    // for new starts and finishes.
                    var activity = a*1;

                    if ( calBeing[a] != calEnding[a])
                    {
                        // calendar change
                        calendarsReassigned.Add( new ActivityCalendarReassignedEvent( a*1, calBeing[a], calEnding[a]));
                    }
                    // A revised original duration of an activity still unfinished is a forecast revision.
                    if (finEnding[a] == Int32.MaxValue && before.activityOriginalDuration.rawArrayUnsafe[a] != after.activityOriginalDuration.rawArrayUnsafe[a])
                    {
                        // The event carries the remaining duration from both snapshots and the
                        // after snapshot's original duration. An after finish of Int32.MaxValue
                        // marks an activity with no actual finish, so a finished activity whose
                        // original duration was revised gives no event here.
                        forecastDurationsChanged.Add(new ForecastDurationChangedEvent(activity, before.activityRemainingDuration.rawArrayUnsafe[a], after.activityRemainingDuration.rawArrayUnsafe[a],
                            after.activityOriginalDuration.rawArrayUnsafe[a]));
                    }
                    // A type change records the before and after types, tagged with the after
                    // project id. The irregular-actuals branches further down test typBeing, which
                    // is the before type.
                    if ( typBeing[a] != typEnding[a])
                    {
                        var be0 = typBeing[a];
                        var be1 = typEnding[a];
                        activityTypesChanged.Add( new ActivityTypeChangedEvent( last, activity, be0, be1));
                    }
                    var cI0 = conBeing[a];
                    var cI1 = conEnding[a];
                    if (!cI0.Equals(cI1))
                    {
                        // Each side is stored both raw and in the form returned by
                        // Drarotro.Helpers.mapActivityConstraint for snapshotDate.
                        constraintsChanged.Add( new ConstraintChangedEvent( activity, conBeing[a], Drarotro.Helpers.mapActivityConstraint( snapshotDate, conBeing[a]), conEnding[a], Drarotro.Helpers.mapActivityConstraint( snapshotDate, conEnding[a])));
                    }
                    
                    {
                        // ts0 and ts1 are the before and after actual starts, with Int32.MaxValue
                        // meaning no actual start. The same two variables are reused for the
                        // finishes in the finish block.
                        var ts0 = sttBeing[a];
                        var ts1 = sttEnding[a];
                        // cso is the start that the finish block compares against. It keeps ts1
                        // unless the start change is only reported as improper, in which case it
                        // falls back to ts0. When the start is unchanged, cso equals both starts.
                        var cso = ts1;
                        if (ts0 != ts1)
                        {               
                            // Some kind of start date assignment     
                            if ( ts0 == Int32.MaxValue && ts1 >= new0 && ts1 <= new1)
                            {
                                // started during this period                        
                                startedActivities.Add(new ActivityStartedEvent(activity, ts1, false));
                            }
                            else if (treatIrregularActualsAsProgress)
                            {
                                // With irregular actuals treated as progress, a task-dependent
                                // activity (judged by its before type) whose new start differs
                                // from its new finish is placed using the after finish, odf,
                                // instead of its start. Every other activity is placed with ts1
                                // itself in the else branch.
                                if ( typBeing[a] == ActivityType.TaskDependent && ts1 != finEnding[a])
                                {
                                    // irregular actuals
                                    var odf = finEnding[a];
                                    // ts0 below Int32.MaxValue means the activity already had a
                                    // start that has now moved or been cleared.
                                    if ( ts0 < Int32.MaxValue)
                                    {
                                        // If odf lies before the period, a single irregular start
                                        // is recorded holding the old start twice and odf as its
                                        // last field.
                                        if ( odf < new0)
                                        {
                                            irregularActivityStarts.Add( new ActivityIrregularStartEvent( activity, ts0*1, ts0*1, odf*1));
                                        
                                        }
                                        else
                                        {
                                            // Otherwise the irregular start is closed with
                                            // Int32.MaxValue and the new date is placed. Inside
                                            // the period it also becomes a started event flagged
                                            // true, and after new1 a prospective start. An odf of
                                            // Int32.MaxValue adds neither.
                                            irregularActivityStarts.Add( new ActivityIrregularStartEvent( activity, ts0*1, ts0*1, Int32.MaxValue));
                                            if ( odf <= new1)
                                            {
                                                startedActivities.Add(new ActivityStartedEvent(activity, odf, true));
                                            }
                                            else if ( odf < Int32.MaxValue)
                                            {
                                                // The prospective start keeps the old start in its
                                                // second field, Int32.MaxValue in its third and the
                                                // future date odf in its last.
                                                irregularActivityProspectiveStarts.Add(new ActivityIrregularStartEvent(activity, ts0*1, Int32.MaxValue, odf*1));
                                            }
                                            // record finish on same (provisional) day as start.
                                            var ef0 = finBeing[a];
                                            // When the finish is present and equal in both
                                            // snapshots, the finish block below never runs for it,
                                            // so this is the only place it produces events. It
                                            // becomes a closed irregular finish plus a flagged
                                            // finished event if on or before new1, or a
                                            // prospective finish otherwise.
                                            if ( ef0 < Int32.MaxValue && ef0 == finEnding[a])
                                            {
                                                irregularActivityEnds.Add(new ActivityIrregularFinishEvent(activity, ef0*1, ef0*1, Int32.MaxValue));
                                                if ( ef0 <= new1)
                                                {
                                                    finishedActivities.Add(new ActivityFinishedEvent(activity, ef0, true));
                                                }
                                                else
                                                {
                                                    irregularActivityProspectiveEnds.Add(new ActivityIrregularFinishEvent(activity, ef0*1, Int32.MaxValue, ef0*1));
                                                }
                                            }
                                        }
                                    }
                                    else { 
                                        // irregular start with no reported start, i.e. a start when there is no previous information.
                                        var startEnd = new ActivityIrregularStartEvent(activity, ts0*1, ts0*1, odf*1);
                                        // Reached with no previous start, so the event's first two
                                        // fields are Int32.MaxValue. An odf before new0 gives an
                                        // irregular start. Any other odf, including one inside the
                                        // period or Int32.MaxValue, gives a prospective one.
                                        if ( odf < new0)
                                        {
                                            irregularActivityStarts.Add(startEnd);
                                        }
                                        else
                                        {
                                            irregularActivityProspectiveStarts.Add(startEnd);
                                        }
                                    }
                                    // After the odf-based events, the task-dependent case is also
                                    // reported as an improper start change. That event holds the
                                    // real after start, or ValueNone when it is Int32.MaxValue.
                                    actualStartsImproperlyChanged.Add(new ActualStartImproperlyChangedEvent(last, activity, ts1 == Int32.MaxValue ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(ts1)));
                                }
                                else
                                {
                                    // Same placement as the task-dependent branch, but driven by
                                    // ts1. Example with new0 = 100 and new1 = 130: ts0 = 90 and
                                    // ts1 = 95 gives one irregular start (90, 90, 95). ts1 = 120
                                    // gives a closed irregular start plus
                                    // ActivityStartedEvent(activity, 120, true). ts1 = 150 gives
                                    // the closed irregular start plus a prospective start carrying
                                    // 150.
                                    if ( ts0 < Int32.MaxValue)
                                    {
                                        if ( ts1 < new0)
                                        {
                                            irregularActivityStarts.Add( new ActivityIrregularStartEvent( activity, ts0*1, ts0*1, ts1*1));
                                        }
                                        else
                                        {
                                            // A cleared start (ts1 = Int32.MaxValue) also takes
                                            // this path. When new1 is below Int32.MaxValue, it
                                            // adds only this closed irregular start, because
                                            // Int32.MaxValue fails both tests that follow.
                                            irregularActivityStarts.Add( new ActivityIrregularStartEvent( activity, ts0*1, ts0*1, Int32.MaxValue));
                                            if ( ts1 <= new1)
                                            {
                                                startedActivities.Add(new ActivityStartedEvent(activity, ts1, true));
                                            }
                                            else if ( ts1 < Int32.MaxValue)
                                            {
                                                irregularActivityProspectiveStarts.Add(new ActivityIrregularStartEvent(activity, ts0*1, Int32.MaxValue, ts1*1));
                                            }
                                            // record finish on same (provisional) day as start.
                                            var ef0 = finBeing[a];
                                            // Mirrors the unchanged-finish handling in the
                                            // task-dependent branch, with the same fields and the
                                            // same new1 cut-off.
                                            if ( ef0 < Int32.MaxValue && ef0 == finEnding[a])
                                            {
                                                irregularActivityEnds.Add(new ActivityIrregularFinishEvent(activity, ef0*1, ef0*1, Int32.MaxValue));
                                                if ( ef0 <= new1)
                                                {
                                                    finishedActivities.Add(new ActivityFinishedEvent(activity, ef0, true));
                                                }
                                                else
                                                {
                                                    irregularActivityProspectiveEnds.Add(new ActivityIrregularFinishEvent(activity, ef0*1, Int32.MaxValue, ef0*1));
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // irregular start with no reported start, i.e. a start when there is no previous information.
                                        var startEnd = new ActivityIrregularStartEvent(activity, ts0*1, ts0*1, ts1*1);
                                        // Reached only when the activity had no start and ts1
                                        // falls outside the period. A ts1 before new0 gives an
                                        // irregular start, and one after new1 a prospective start.
                                        // Example with new0 = 100 and new1 = 130: ts1 = 140 gives
                                        // a prospective start with Int32.MaxValue in the first two
                                        // fields and 140 last.
                                        if ( ts1 < new0)
                                        {
                                            irregularActivityStarts.Add(startEnd);
                                        }
                                        else
                                        {
                                            irregularActivityProspectiveStarts.Add(startEnd);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without the progress treatment, any start change other than a
                                // first start inside the period is only reported. cso then reverts
                                // to ts0, so the finish is judged against the start the before
                                // snapshot had.
                                actualStartsImproperlyChanged.Add(new ActualStartImproperlyChangedEvent(last, activity, ts1 == Int32.MaxValue ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(ts1)));
                                cso = ts0;
                            }
                        }
                        
                        // Finishes are checked whether or not the start changed, and always after
                        // the start block, because the checks depend on cso.
                        if ( finBeing[a] != finEnding[a])
                        {
                            ts0 = finBeing[a];
                            ts1 = finEnding[a];
                            // A first finish inside the period becomes a plain finished event only
                            // if it is not earlier than cso. Example with new0 = 100, new1 = 130
                            // and cso = 115: a new finish of 120 is accepted, while 110 is not and
                            // falls through to the branches below.
                            if ( ts0 == Int32.MaxValue && ts1 >= new0 && ts1 <= new1 && ts1 >= cso)
                            {
                                // finished during this period                        
                                finishedActivities.Add(new ActivityFinishedEvent( activity, ts1, false));
                            }
                            else if (treatIrregularActualsAsProgress)
                            {
                                // A resource-dependent activity (judged by its before type) whose
                                // new finish differs from cso is placed using cso as its finish
                                // date. This mirrors how task-dependent starts use the finish.
                                if ( typBeing[a] == ActivityType.ResourceDependent && ts1 != cso)
                                {                                
                                    // irregular actuals
                                    if (ts0 < Int32.MaxValue)
                                    {
                                        // cso is placed the same way the start logic places dates.
                                        // Before new0 it gives one irregular finish ending at cso.
                                        // Otherwise it gives a closed irregular finish, plus a
                                        // flagged finished event inside the period or a
                                        // prospective finish after new1.
                                        if ( cso < new0)
                                        {
                                            irregularActivityEnds.Add( new ActivityIrregularFinishEvent( activity, ts0*1, ts0*1, cso*1));
                                    
                                        }
                                        else
                                        {
                                            irregularActivityEnds.Add( new ActivityIrregularFinishEvent( activity, ts0*1, ts0*1, Int32.MaxValue));
                                            if ( cso <= new1)
                                            {
                                                finishedActivities.Add(new ActivityFinishedEvent(activity, cso, true));
                                            }
                                            else if ( cso < Int32.MaxValue)
                                            {
                                                irregularActivityProspectiveEnds.Add(new ActivityIrregularFinishEvent(activity, ts0*1, Int32.MaxValue, cso*1));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no previous finish, a cso before new0 gives an
                                        // irregular finish, and any other cso a prospective one.
                                        // Both have Int32.MaxValue in their first two fields.
                                        var finEnd = new ActivityIrregularFinishEvent(activity, ts0*1, ts0*1, cso*1);
                                        if ( cso < new0)
                                        {
                                            irregularActivityEnds.Add(finEnd);
                                        }
                                        else
                                        {
                                            irregularActivityProspectiveEnds.Add(finEnd);
                                        }
                                    }
                                    // The resource-dependent case is also reported as an improper
                                    // finish change. That event carries cso and the real after
                                    // finish, each ValueNone when it is Int32.MaxValue.
                                    actualFinishesImproperlyChanged.Add(new ActualFinishImproperlyChangedEvent(last, activity, cso == Int32.MaxValue ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(cso), ts1 == Int32.MaxValue ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(ts1)));                                        
                                }
                                else if ( ts0 < Int32.MaxValue)
                                {
                                    // Other activities with an existing finish place ts1 the same
                                    // way. When new1 is below Int32.MaxValue, a cleared finish
                                    // adds only the closed irregular finish.
                                    if ( ts1 < new0)
                                    {
                                        irregularActivityEnds.Add( new ActivityIrregularFinishEvent( activity, ts0*1, ts0*1, ts1*1));
                                    }
                                    else
                                    {
                                        irregularActivityEnds.Add( new ActivityIrregularFinishEvent( activity, ts0*1, ts0*1, Int32.MaxValue));
                                        if ( ts1 <= new1)
                                        {
                                            finishedActivities.Add(new ActivityFinishedEvent(activity, ts1, true));
                                            }
                                        else if ( ts1 < Int32.MaxValue)
                                        {
                                            irregularActivityProspectiveEnds.Add(new ActivityIrregularFinishEvent(activity, ts0*1, Int32.MaxValue, ts1*1));
                                        }
                                    }
                                }
                                else
                                { 
                                    // A first finish that is outside the period, or inside it but
                                    // earlier than cso, lands here. Only a finish before new0
                                    // becomes an irregular finish. A finish inside the period but
                                    // before cso, or after new1, becomes a prospective finish.
                                    var finEnd = new ActivityIrregularFinishEvent(activity, ts0*1, ts0*1, ts1*1);
                                    if ( ts1 < new0)
                                    {
                                        irregularActivityEnds.Add(finEnd);
                                    }
                                    else
                                    {
                                        irregularActivityProspectiveEnds.Add(finEnd);
                                    }
                                }
                            }
                            else
                            {
                                // Without the progress treatment, every finish change other than
                                // an accepted first finish is only reported, carrying both the
                                // before and after finish as value options.
                                actualFinishesImproperlyChanged.Add(new ActualFinishImproperlyChangedEvent(last, activity, ts0 == Int32.MaxValue ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(ts0), ts1 == Int32.MaxValue ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(ts1)));
                            }
                            
                        }
                    }
                    // WBS node and name differences are checked for every activity present in both
                    // snapshots, independent of any start or finish result.
                    if ( wbsBeing[a] != wbsEnding[a])
                    {
                        wbsNodeChanged.Add( new ActivityWbsNodeChangedEvent( activity, wbsBeing[a], wbsEnding[a]));
                    }
                    if ( namBeing[a] != namEnding[a])
                    {
                        nameChanged.Add(new ActivityNameChangedEvent( activity, namBeing[a], namEnding[a]));
                    }
                }
                else if ( g0 && !g1)
                {
                    // This activity was deleted since the last snapshot.

                    removedActivities.Add(a*1);
                }
                else if ( !g0 && g1)
                {
                    // This activity was added since the last snapshot.

                    insertedActivities.Add(a*1);
                }
            }
            // Suspend/resume pairs use Int32.MinValue, not Int32.MaxValue, for a missing date, and
            // each such date becomes ValueNone in the event. Event fields are ordered as activity,
            // before start, before end, after start, after end.
            foreach ( var key in before.activitySuspendResume)
            {
                var actStart = key.Value.Item1;
                var actEnd = key.Value.Item2;
                var info = UtilFs.General.findValue( after.activitySuspendResume, key.Key);
                if (info.IsNone)
                {
                    // An entry that disappeared from the after map is reported only when the
                    // activity exists in the after snapshot. The two after fields are then
                    // ValueNone.
                    if ( after.activityExists[key.Key])
                    {
                        suspendResumeChanged.Add( new SuspendResumeChangedEvent( key.Key, (actStart == Int32.MinValue ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(actStart)), (actEnd == Int32.MinValue ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(actEnd)), FSharpValueOption<int>.ValueNone, FSharpValueOption<int>.ValueNone));
                    }
                }
                else if ( info.Value.Item1 != actStart || info.Value.Item2 != actEnd)
                {
                    // before1 and before2 hold the after snapshot's start and end, and they fill
                    // the last two event fields.
                    var before1 = info.Value.Item1; 
                    var before2 = info.Value.Item2; 
                    suspendResumeChanged.Add( new SuspendResumeChangedEvent( key.Key, (actStart == Int32.MinValue ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(actStart)), (actEnd == Int32.MinValue ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(actEnd)), (before1 == Int32.MinValue ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(before1)), (before2 == Int32.MinValue ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(before2))));
                }
            }
            foreach ( var key in after.activitySuspendResume)
            {
                var actStart = key.Value.Item1;
                var actEnd = key.Value.Item2;
                // Entries only in the after map are reported as new when the activity existed in
                // the before snapshot. Keys present in both maps were already compared in the
                // previous loop.
                if ( !before.activitySuspendResume.ContainsKey(key.Key) && before.activityExists[key.Key])
                {
                    suspendResumeChanged.Add( new SuspendResumeChangedEvent( key.Key, FSharpValueOption<int>.ValueNone, FSharpValueOption<int>.ValueNone, (actStart == Int32.MinValue ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(actStart)), (actEnd == Int32.MinValue ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(actEnd))));
                }
            }


            // inUse is the negation of the after snapshot's ignoreExternalRelationships flag, and
            // it is stored on each external predecessor and successor event.
            var inUse = !after.ignoreExternalRelationships;

            // These scratch lookups are reused for every activity and cleared before each use.
            // matching is keyed exactly on (externalProjectId, externalActId, relType), while matchingWeak ignores externalProjectId and
            // serves as a fallback.
            var matching = new Dictionary<(string, string, Drarotro.RelationshipType), ExternalRelationshipWithDrivingDate>();
            var matchingWeak = new MultiValueDictionary<(string, Drarotro.RelationshipType), ExternalRelationshipWithDrivingDate>();
            // externalAnalysis collects every added, removed or modified predecessor change by
            // activity id. externalRelationshipsRaw collects the before relationships that matched
            // without change. Only the predecessor loops fill them, and the early start events
            // read them later.
            var externalAnalysis = new MultiValueDictionary<int, ExternalRelationshipChange>();
            var externalRelationshipsRaw = new MultiValueDictionary<int, ExternalRelationshipWithDrivingDate>();

            // For each activity with external predecessors before, sched and after1 are its
            // external early starts in each snapshot. Their Date values, or ValueNone, are copied
            // into every predecessor event for that activity.
            foreach ( var asPair in before.externalActivityPredecessors)
            {
                var actId = asPair.Key;
                var sched = findValue(before.activityExternalEarlyStarts, actId);
                var after1 = findValue(after.activityExternalEarlyStarts, actId);
                var afterRelationships = findValue(after.externalActivityPredecessors, actId);
                if ( afterRelationships.IsSome)
                {
                    var asArray = afterRelationships.Value;
                    matching.Clear();
                    matchingWeak.Clear();
                    for ( var a = 0; a < asArray.Length; a++)
                    {
                        var rel1 = asArray[a];
                        var key1 = (rel1.externalProjectId, rel1.externalActId, rel1.relType);
                        // Dictionary.Add throws ArgumentException on a repeated key. One
                        // activity's after-snapshot relationships must therefore be unique in
                        // (externalProjectId, externalActId, relType).
                        matching.Add( key1, rel1);
                        var weakKey1 = (rel1.externalActId, rel1.relType);
                        // matchingWeak can hold several relationships under one key, and that
                        // count decides below whether the fallback key may be used.
                        matchingWeak.Add( weakKey1, rel1);
                    }
                    var rels = asPair.Value;
                    for ( var a = 0; a < rels.Length; a++)
                    {
                        var item1 = rels[a];
                        var key2 = (item1.externalProjectId, item1.externalActId, item1.relType);
                        var matchingCandidate = FSharpValueOption<ExternalRelationshipWithDrivingDate>.ValueNone;
                        // An exact match is removed from matching, so the entries left after the
                        // loop are exactly the after relationships never paired, and they are
                        // reported as added.
                        var candidate = findValue(matching, key2);
                        if (candidate.IsSome)
                        {
                            matching.Remove(key2);
                            matchingCandidate = candidate;
                        }
                        else
                        {
                            var weakKey2 = (item1.externalActId, item1.relType);
                            var weakCandidates = matchingWeak.getOrNone(weakKey2);
                            // The weak key is used only when it is unambiguous, meaning exactly
                            // one after relationship shares (externalActId, relType). With two or more, the
                            // before relationship is treated as removed.
                            if (weakCandidates.IsSome && weakCandidates.Value.Count == 1)
                            {
                                // Head takes the single relationship in the unambiguous weak
                                // group.
                                var driving = SeqModule.Head(weakCandidates.Value);
                                // Removes the weak candidate under its own externalProjectId so it is not also
                                // reported as added. Remove returns false without throwing if that
                                // entry is already gone.
                                matching.Remove((driving.externalProjectId, item1.externalActId, item1.relType));
                                matchingCandidate = FSharpValueOption<ExternalRelationshipWithDrivingDate>.NewValueSome(driving);
                            }
                        }
                        if (matchingCandidate.IsSome)
                        {
                            var matchingValue = matchingCandidate.Value;
                            // A matched pair counts as modified when lag differs or drivingDate is not
                            // equal. Other fields are not compared.
                            if ( matchingValue.lag != item1.lag || !item1.drivingDate.Equals(matchingValue.drivingDate))
                            {
                                // The Pair holds the after relationship first and the before
                                // relationship second.
                                var mod = ExternalRelationshipChange.NewExternalRelModified(new Pair<ExternalRelationshipWithDrivingDate, ExternalRelationshipWithDrivingDate>(matchingValue, item1));
                                externalRelationshipsModified.Add( new ActivityExternalPredecessorModifiedEvent( actId, mod, sched.IsSome ? FSharpValueOption<int>.NewValueSome(sched.Value.Date) : FSharpValueOption<int>.ValueNone, after1.IsSome ? FSharpValueOption<int>.NewValueSome(after1.Value.Date) : FSharpValueOption<int>.ValueNone, inUse));
                                externalAnalysis.Add( actId, mod);
                            }
                            else
                            {
                                // no change
                                externalRelationshipsRaw.Add( actId, item1);
                            }
                        }
                        else
                        {
                            // A before relationship with neither an exact match nor an unambiguous
                            // weak match is reported as removed.
                            var mod = ExternalRelationshipChange.NewExternalRelRemoved(item1);
                            externalRelationshipsModified.Add( new ActivityExternalPredecessorModifiedEvent( actId, mod, sched.IsSome ? FSharpValueOption<int>.NewValueSome(sched.Value.Date) : FSharpValueOption<int>.ValueNone, after1.IsSome ? FSharpValueOption<int>.NewValueSome(after1.Value.Date) : FSharpValueOption<int>.ValueNone, inUse));
                                
                            externalAnalysis.Add( actId, mod);
                        }
                    }
                    // Runs after all before relationships are processed, so only the unpaired
                    // after relationships remain in matching.
                    foreach ( var rest in matching)
                    {
                        var mod = ExternalRelationshipChange.NewExternalRelAdded(rest.Value);
                        externalRelationshipsModified.Add( new ActivityExternalPredecessorModifiedEvent( actId, mod, sched.IsSome ? FSharpValueOption<int>.NewValueSome(sched.Value.Date) : FSharpValueOption<int>.ValueNone, after1.IsSome ? FSharpValueOption<int>.NewValueSome(after1.Value.Date) : FSharpValueOption<int>.ValueNone, inUse));
                                
                        externalAnalysis.Add( actId, mod);
                    }
                }
                else if ( after.activityExists[actId])
                {
                    // remove all
                    var rels = asPair.Value;
                    // An activity whose after map has no predecessor entry reports each before
                    // relationship as removed, but only if the activity exists in the after
                    // snapshot. Deleted activities get no events here.
                    for ( var a = 0; a < rels.Length; a++)
                    {
                        var item1 = rels[a];
                        var mod = ExternalRelationshipChange.NewExternalRelRemoved(item1);
                        externalRelationshipsModified.Add( new ActivityExternalPredecessorModifiedEvent( actId, mod, sched.IsSome ? FSharpValueOption<int>.NewValueSome(sched.Value.Date) : FSharpValueOption<int>.ValueNone, after1.IsSome ? FSharpValueOption<int>.NewValueSome(after1.Value.Date) : FSharpValueOption<int>.ValueNone, inUse));
                                
                        externalAnalysis.Add( actId, mod);
                    }
                }
            }
            // Handles activities whose predecessor list appears only in the after snapshot.
            // Activities with a before entry were already matched above and are skipped.
            foreach ( var asPair in after.externalActivityPredecessors)
            {
                var actId = asPair.Key;
                var sched = findValue(before.activityExternalEarlyStarts, actId);
                // if previous relationships didn't exist
                var rr0 = findValue(before.externalActivityPredecessors, actId) ; if ( rr0.IsSome) { continue; }
                var after1 = findValue(after.activityExternalEarlyStarts, actId);
                // Each relationship is reported as added only for an activity that existed before,
                // so newly inserted activities contribute no added-relationship events.
                if ( before.activityExists[actId])
                {
                    var rels = asPair.Value;
                    for ( var a = 0; a < rels.Length; a++)
                    {
                        var item1 = rels[a];
                        var mod = ExternalRelationshipChange.NewExternalRelAdded(item1);
                        externalRelationshipsModified.Add( new ActivityExternalPredecessorModifiedEvent( actId, mod, sched.IsSome ? FSharpValueOption<int>.NewValueSome(sched.Value.Date) : FSharpValueOption<int>.ValueNone, after1.IsSome ? FSharpValueOption<int>.NewValueSome(after1.Value.Date) : FSharpValueOption<int>.ValueNone, inUse));
                                
                        externalAnalysis.Add( actId, mod);
                    }
                }
            }
            
            // Outgoing relationships use the same exact-then-weak matching, but matched entries
            // stay in matching and leftovers are not reported. For an activity with entries in
            // both snapshots, only removals and modifications are recorded here. Additions come
            // only from the loop over after.externalActivitySuccessors, for activities with no before entry.
            foreach ( var asPair in before.externalActivitySuccessors)
            {
                var actId = asPair.Key;
                var afterRelationships = findValue(after.externalActivitySuccessors, actId);
                // Unlike predecessor events, successor events carry no early start dates and are
                // not recorded in externalAnalysis or externalRelationshipsRaw.
                if ( afterRelationships.IsSome)
                {
                    matching.Clear();
                    matchingWeak.Clear();
                    {
                        var asArray = afterRelationships.Value;
                        for ( var a = 0; a < asArray.Length; a++)
                        {
                            var rel1 = asArray[a];
                            var key1 = (rel1.externalProjectId, rel1.externalActId, rel1.relType);
                            matching.Add( key1, rel1);
                            var weakKey1 = (rel1.externalActId, rel1.relType);
                            matchingWeak.Add( weakKey1, rel1);
                        }
                    }
                    var rels = asPair.Value;
                    for ( var a = 0; a < rels.Length; a++)
                    {
                        var item1 = rels[a];
                        var key2 = (item1.externalProjectId, item1.externalActId, item1.relType);
                        var candidate = findValue(matching, key2);
                        if (candidate.IsNone)
                        {
                            var weakKey2 = (item1.externalActId, item1.relType);
                            var weakCandidates = matchingWeak.getOrNone(weakKey2);
                            if (weakCandidates.IsSome && weakCandidates.Value.Count == 1)
                            {
                                candidate = FSharpValueOption<ExternalRelationshipWithDrivingDate>.NewValueSome(SeqModule.Head(weakCandidates.Value));
                            }
                        }
                        if (candidate.IsNone)
                        {
                            // no match found
                            externalOutgoingRelationshipsModified.Add(new ActivityExternalSuccessorModifiedEvent(actId, ExternalRelationshipChange.NewExternalRelRemoved(item1), inUse));
                            continue;
                        }
                        var value = candidate.Value;
                        // Modification uses the same lag and drivingDate test as for predecessors,
                        // with the after relationship first in the Pair.
                        if ( value.lag != item1.lag || !item1.drivingDate.Equals(value.drivingDate))
                        {
                            externalOutgoingRelationshipsModified.Add(new ActivityExternalSuccessorModifiedEvent(actId, ExternalRelationshipChange.NewExternalRelModified(new Pair<ExternalRelationshipWithDrivingDate, ExternalRelationshipWithDrivingDate>(value, item1)), inUse));
                        }
                        else
                        {
                       
                            // no change
                        }
                    }
                }
                else if ( after.activityExists[actId])
                {
                    // remove all
                    var rels = asPair.Value;
                    // When the after map has no successor entry and the activity still exists,
                    // every before successor is reported as removed.
                    for ( var a = 0; a < rels.Length; a++)
                    {
                        var item1 = rels[a];
                        externalOutgoingRelationshipsModified.Add(new ActivityExternalSuccessorModifiedEvent(actId, ExternalRelationshipChange.NewExternalRelRemoved(item1), inUse));
                    }
                }
            }
            foreach ( var asPair in after.externalActivitySuccessors)
            {
                var actId = asPair.Key;
                var rr0 = findValue(before.externalActivitySuccessors, actId) ; if ( rr0.IsSome) { continue; }
                // Successors listed only in the after snapshot count as added only for activities
                // that existed in the before snapshot.
                if ( before.activityExists[actId])
                {
                    var rels = asPair.Value;
                    for ( var a = 0; a < rels.Length; a++)
                    {
                        var item1 = rels[a];
                        externalOutgoingRelationshipsModified.Add(new ActivityExternalSuccessorModifiedEvent(actId, ExternalRelationshipChange.NewExternalRelAdded(item1), inUse));
                    }
                }
            }
            // This pass must follow the predecessor loops. Each event attaches that activity's
            // collected externalAnalysis changes and unchanged raw relationships as arrays, or
            // empty arrays when the activity has none.
            foreach ( var asPair in before.activityExternalEarlyStarts)
            {
                var actId = asPair.Key;
                var after1 = findValue(after.activityExternalEarlyStarts, actId);
                if (after1.IsSome)
                {
                    var value = after1.Value;
                    // A change is detected with Equals on the whole ExternalEarlyStartDate value.
                    // The event also carries the explicit external early starts looked up in both
                    // snapshots and the two active flags derived from ignoreExternalRelationships.
                    if ( !asPair.Value.Equals(value))
                    {
                        // changed
                        externalEarlyStartChanged.Add(new ActivityExternalEarlyStartChangedEvent(actId, FSharpValueOption<ExternalEarlyStartDate>.NewValueSome( asPair.Value), FSharpValueOption<ExternalEarlyStartDate>.NewValueSome(value), findValue(before.activityExplicitExternalEarlyStarts, actId), findValue(after.activityExplicitExternalEarlyStarts, actId), UtilFs.ValueOption.getOrElse<ExternalRelationshipChange[]>( System.Array.Empty<ExternalRelationshipChange>(), Microsoft.FSharp.Core.ValueOption.Map(FSharpFunc<IReadOnlyCollection<ExternalRelationshipChange>, ExternalRelationshipChange[]>.FromConverter((x) => x.ToArray()), externalAnalysis.getOrNone(actId))), UtilFs.ValueOption.getOrElse<ExternalRelationshipWithDrivingDate[]>( System.Array.Empty<ExternalRelationshipWithDrivingDate>(), Microsoft.FSharp.Core.ValueOption.Map(FSharpFunc<IReadOnlyCollection<ExternalRelationshipWithDrivingDate>, ExternalRelationshipWithDrivingDate[]>.FromConverter((x) => x.ToArray()), externalRelationshipsRaw.getOrNone(actId))), !before.ignoreExternalRelationships, !after.ignoreExternalRelationships));
                    }
                }
                else if ( after.activityExists[actId])
                {
                        // A lost early start is reported with ValueNone as its after value, and
                        // only for activities present in the after snapshot.
                        externalEarlyStartChanged.Add(new ActivityExternalEarlyStartChangedEvent(actId, FSharpValueOption<ExternalEarlyStartDate>.NewValueSome( asPair.Value), FSharpValueOption<ExternalEarlyStartDate>.ValueNone, findValue(before.activityExplicitExternalEarlyStarts, actId), findValue(after.activityExplicitExternalEarlyStarts, actId), UtilFs.ValueOption.getOrElse<ExternalRelationshipChange[]>( System.Array.Empty<ExternalRelationshipChange>(), Microsoft.FSharp.Core.ValueOption.Map(FSharpFunc<IReadOnlyCollection<ExternalRelationshipChange>, ExternalRelationshipChange[]>.FromConverter((x) => x.ToArray()), externalAnalysis.getOrNone(actId))), UtilFs.ValueOption.getOrElse<ExternalRelationshipWithDrivingDate[]>( System.Array.Empty<ExternalRelationshipWithDrivingDate>(), Microsoft.FSharp.Core.ValueOption.Map(FSharpFunc<IReadOnlyCollection<ExternalRelationshipWithDrivingDate>, ExternalRelationshipWithDrivingDate[]>.FromConverter((x) => x.ToArray()), externalRelationshipsRaw.getOrNone(actId))), !before.ignoreExternalRelationships, !after.ignoreExternalRelationships));
                }
            }
            foreach ( var asPair in after.activityExternalEarlyStarts)
            {
                var actId = asPair.Key;
                var before1 = findValue(before.activityExternalEarlyStarts, actId);
                // Early starts that appear only in the after snapshot are reported with ValueNone
                // as the before value, for activities that existed before.
                if ( before1.IsNone )
                {
                    if (before.activityExists[actId])
                    {
                        externalEarlyStartChanged.Add(new ActivityExternalEarlyStartChangedEvent(actId, FSharpValueOption<ExternalEarlyStartDate>.ValueNone, FSharpValueOption<ExternalEarlyStartDate>.NewValueSome( asPair.Value), findValue(before.activityExplicitExternalEarlyStarts, actId), findValue(after.activityExplicitExternalEarlyStarts, actId), UtilFs.ValueOption.getOrElse<ExternalRelationshipChange[]>( System.Array.Empty<ExternalRelationshipChange>(), Microsoft.FSharp.Core.ValueOption.Map(FSharpFunc<IReadOnlyCollection<ExternalRelationshipChange>, ExternalRelationshipChange[]>.FromConverter((x) => x.ToArray()), externalAnalysis.getOrNone(actId))), UtilFs.ValueOption.getOrElse<ExternalRelationshipWithDrivingDate[]>( System.Array.Empty<ExternalRelationshipWithDrivingDate>(), Microsoft.FSharp.Core.ValueOption.Map(FSharpFunc<IReadOnlyCollection<ExternalRelationshipWithDrivingDate>, ExternalRelationshipWithDrivingDate[]>.FromConverter((x) => x.ToArray()), externalRelationshipsRaw.getOrNone(actId))), !before.ignoreExternalRelationships, !after.ignoreExternalRelationships));
                    }
                }
            }
            // At most one event, and only when ignoreExternalRelationships flips. It carries the after-snapshot counts of
            // externalActivityPredecessors and externalActivitySuccessors entries.
            var externalRelationshipsChanged = before.ignoreExternalRelationships != after.ignoreExternalRelationships ? FSharpValueOption<AreExternalRelationshipsActiveChangedEvent>.NewValueSome( new AreExternalRelationshipsActiveChangedEvent( !before.ignoreExternalRelationships, !after.ignoreExternalRelationships, after.externalActivityPredecessors.Count, after.externalActivitySuccessors.Count)) : FSharpValueOption<AreExternalRelationshipsActiveChangedEvent>.ValueNone;

            // WBS nodes follow the same index-aligned existence comparison as activities, and the
            // after arrays must again be at least as long. Names are compared only for nodes
            // present in both snapshots.
            var wbsBeingExisting = before.wbsNodeExists.rawArrayUnsafe;
            var wbsEndingExisting = after.wbsNodeExists.rawArrayUnsafe;
            var wbsPredicesorsBeing = before.wbsNodeName.rawArrayUnsafe;
            var wbsPredicessorsEnding = after.wbsNodeName.rawArrayUnsafe;
            for ( var a = 0; a < wbsBeingExisting.Length; a++)
            {
                var b0 = wbsBeingExisting[a];
                var b1 = wbsEndingExisting[a];

                if ( b0 && b1)
                {
                    if ( wbsPredicesorsBeing[a] != wbsPredicessorsEnding[a])
                    {
                        wbsNodeNamesChanged.Add(new WbsNodeNameChangedEvent(a*1, wbsPredicesorsBeing[a], wbsPredicessorsEnding[a]));
                    }                
                }
                else if ( b0)
                {
                    // Additions and removals share one list, told apart by the isAdded flag, and
                    // are tagged with the after snapshot's project id.
                    wbsNodesAddedOrRemoved.Add(new WbsNodeAddedOrRemovedEvent( a*1, after.projectId, false));
                }
                else if ( b1)
                {
                    wbsNodesAddedOrRemoved.Add(new WbsNodeAddedOrRemovedEvent( a*1, after.projectId, true));
                }
            }
            // Relationships are compared by index in the same way, and only their existence and
            // lag are examined.
            var relationsBeingActive = before.relationshipExists.rawArrayUnsafe;
            var relationsEndingActive = after.relationshipExists.rawArrayUnsafe;
            var relationsBeingLags = before.relationshipLag.rawArrayUnsafe;
            var relationsEndingLags = after.relationshipLag.rawArrayUnsafe;
            // Lag events take the relationship's id, predActId and succActId from the dataset, indexed by r,
            // not from either snapshot.
            TypedIndexArray<UnifiedRel> relationsAfter = dataset.schedule.network.unifiedRels;
            for ( var r = 0; r < relationsBeingActive.Length; r++)
            {
                var a = relationsBeingActive[r];
                var b = relationsEndingActive[r];
                if ( a && b)
                {
                    if ( relationsBeingLags[r] != relationsEndingLags[r])
                    {
                        var rx = r*1; 
                        // The dataset's relationship at the same index supplies the ids, so index
                        // r must line up with dataset.schedule.network.unifiedRels.
                        var rel = relationsAfter[rx];
                        lagChanged.Add(new LagChangedEvent(rel.id, rel.predActId, rel.succActId, relationsBeingLags[r], relationsEndingLags[r]));
                    }                
                }
                else if ( a && !b)
                {
                    // Removed and inserted relationships are kept as bare indexes and passed to
                    // batchStructureChanges below.
                    removedRelationships.Add(r*1);
                }
                else if ( !a && b)
                {
                    insertedRelationships.Add(r*1);
                }
            }
            // Removed activities are expanded to fragnets against the before snapshot and inserted
            // ones against the after snapshot, so each is read where it exists.
            // batchStructureChanges receives the inserted fragnets before the removed ones, then
            // the inserted and removed relationship indexes.
            var pre = getFragnets(removedActivities, dataset.schedule.network, before);
            var post = getFragnets(insertedActivities, dataset.schedule.network, after);
            var changes = batchStructureChanges( dataset.schedule.network, post, pre, insertedRelationships, removedRelationships);
            // Sorting happens only after all events are collected. Started and finished events are
            // ordered by date.
            ResizeArray.sortBy(FSharpFunc<ActivityStartedEvent, int>.FromConverter((x) => x.date), startedActivities);
            ResizeArray.sortBy(FSharpFunc<ActivityFinishedEvent, int>.FromConverter((x) => x.date), finishedActivities);
            // Sorting by the boolean isAdded puts removals (false) ahead of additions (true).
            ResizeArray.sortBy(FSharpFunc<WbsNodeAddedOrRemovedEvent, bool>.FromConverter((x) => x.isAdded), wbsNodesAddedOrRemoved);
            // Each project-level setting yields an optional event holding both values, present
            // only when the before and after values differ.
            var startToStartLagModeChanged = before.startToStartLagMode == after.startToStartLagMode ? FSharpValueOption<StartToStartLagModeChangedEvent>.ValueNone : FSharpValueOption<StartToStartLagModeChangedEvent>.NewValueSome( new StartToStartLagModeChangedEvent(before.startToStartLagMode, after.startToStartLagMode));
            var progressedSchedulingModeChanged = before.progressedSchedulingMode == after.progressedSchedulingMode ? FSharpValueOption<ProgressedSchedulingModeChangedEvent>.ValueNone : FSharpValueOption<ProgressedSchedulingModeChangedEvent>.NewValueSome( new ProgressedSchedulingModeChangedEvent(before.progressedSchedulingMode, after.progressedSchedulingMode));
            var lagCalendarModeChanged = before.lagCalendarMode == after.lagCalendarMode ? FSharpValueOption<LagCalendarModeChangedEvent>.ValueNone : FSharpValueOption<LagCalendarModeChangedEvent>.NewValueSome( new LagCalendarModeChangedEvent(before.lagCalendarMode, after.lagCalendarMode));
            // The default calendar id is compared with Equals rather than with the == operator.
            var defaultCalendarChanged = before.defaultCalendarId.Equals( after.defaultCalendarId) ? FSharpValueOption<ProjectDefaultCalendarChangedEvent>.ValueNone : FSharpValueOption<ProjectDefaultCalendarChangedEvent>.NewValueSome( new ProjectDefaultCalendarChangedEvent(before.defaultCalendarId, after.defaultCalendarId));
            // The result carries the caller's id, both input snapshots unchanged, the structural
            // change set and every event list copied to an array, followed by the optional setting
            // events as value options.
            return new DiffedSnapshots( id, before, after, changes, calendarsEdited.ToArray(), startedActivities.ToArray(), finishedActivities.ToArray(), irregularActivityStarts.ToArray(), irregularActivityEnds.ToArray(), irregularActivityProspectiveStarts.ToArray(), irregularActivityProspectiveEnds.ToArray(), calendarsReassigned.ToArray(), activityTypesChanged.ToArray(), constraintsChanged.ToArray(), actualStartsImproperlyChanged.ToArray(), actualFinishesImproperlyChanged.ToArray(), suspendResumeChanged.ToArray(), externalEarlyStartChanged.ToArray(), externalRelationshipsModified.ToArray(), externalOutgoingRelationshipsModified.ToArray(), wbsNodeChanged.ToArray(), nameChanged.ToArray(), lagChanged.ToArray(), wbsNodesAddedOrRemoved.ToArray(), wbsNodeNamesChanged.ToArray(), startToStartLagModeChanged, externalRelationshipsChanged, progressedSchedulingModeChanged, lagCalendarModeChanged, defaultCalendarChanged, forecastDurationsChanged.ToArray());
        }
    }
}
