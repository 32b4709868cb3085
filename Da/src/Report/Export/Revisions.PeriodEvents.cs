/*
 * For each period from firstPeriod to lastPeriod, computes the activities whose at complete
 * duration changed through progress or was touched by a revision. It compares three snapshots of
 * each activity (period start, half step, and the next period's start) with the customized diff's
 * pre and post values. Each period yields one event list in ascending activity order, ending in a
 * MaxAct entry. Small accessor aliases, a minutes-to-workdays conversion and a binary search sit
 * alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drarotro;
using Drarotro.Scheduling;
using UtilFs.Collections;
using static Da.Report.Core;

namespace Da
{
    public static partial class Types
    {
        public readonly partial struct UnifiedRel
        {
            public int PredecessorId => predActId;
            public int SuccessorId => succActId;
            public RelationshipType RelationshipType_ => relType;
        }

        public sealed partial class UnifiedCalendarVersion
        {
            public string Name => calName;
            public TimeConversionFactors ConvFactor => conversionFactors;
        }
    }

    public static partial class Helpers
    {
        public static string getP6DateOrDateTimeString(DateTime dt) => Shared.Helpers.getP6DateOrDateTimeString(dt);

        /// <summary>Working minutes in days of the calendar's hours per day.</summary>
        public static double minutesToWorkDays(TimeConversionFactors conv, int minutes) => minutes / (conv.HoursPerDay * 60d);
    }

}

namespace Da.Cs
{
    public static partial class DataProcessing
    {
        /// <summary>The index of the first item that meets the predicate, in a span where it holds from some index on (its length where none does).</summary>
        public static int IndexOfFirstTrue<T>(Span<T> items, Predicate<T> predicate)
        {
            // The answer stays in the half-open range [lo, hi). For false, false, true, true: mid
            // 2 is true so hi becomes 2, then mid 1 is false so lo becomes 2, and 2 is returned.
            // An empty span returns 0.
            int lo = 0, hi = items.Length;
            while (lo < hi)
            {
                // Writing it as lo + (hi - lo) / 2 keeps the sum from overflowing int.
                var mid = lo + (hi - lo) / 2;
                if (predicate(items[mid])) hi = mid; else lo = mid + 1;
            }
            return lo;
        }
    }
}

namespace Da.Report.Export
{
    public static partial class Revisions
    {
        /// <summary>
        /// Each period's at complete duration events, by activity, each list ending in an entry past
        /// every activity: progress (impactful or not) where an activity's at complete duration at the
        /// half step differs from the period start's; and the revisions between the half step and the
        /// next update: calendar, type, actual start, actual finish and remaining duration.
        /// </summary>
        public static IEnumerable<KeyValuePair<int, List<ActivityAtCompleteDurationEvents>>> computeActivityAtCompleteDurationEventsForPeriodRange(
            Da.Arrows.Core.PartitionedDataset dataset, ReportData report, ScheduleCaching.ScheduleInputsOutputsCache inputsOutputsCache, int firstPeriod, int lastPeriod)
        {
            var simulated = dataset.simulated;
            var numActivities = dataset.unified.schedule.network.numActivities;
            for (var p = firstPeriod; p <= lastPeriod; p++)
            {
                var diff = dataset.customized.diffs.rawArrayUnsafe[p];
                var periodStart = simulated.virtualInputsAndOutputs.rawArrayUnsafe[p].periodStart;
                var halfStep = simulated.virtualInputsAndOutputs.rawArrayUnsafe[p].halfStep;
                // The last period has no next period start, so the final snapshot stands in as its
                // finish.
                var periodFinish = p + 1 < simulated.virtualInputsAndOutputs.rawArrayUnsafe.Length
                    ? simulated.virtualInputsAndOutputs.rawArrayUnsafe[p + 1].periodStart : simulated.finalSnapshotVirtualInputsAndOutputs;
                // Holds the activity ids that this period's report lists as impactful progress
                // entries.
                var impactful = new HashSet<int>(report.periods.rawArrayUnsafe[p].progressTableEntries.Where(e => e.isImpactful).Select(e => e.actId));
                var events = new List<ActivityAtCompleteDurationEvents>();
                for (var act = 0; act < numActivities; act++)
                {
                    // Activities missing on either side of the diff are skipped, so no pre or post
                    // comparison reads a nonexistent activity.
                    if (!diff.pre.activityExists.rawArrayUnsafe[act] || !diff.post.activityExists.rawArrayUnsafe[act]) continue;
                    var (before, half, after) = (periodStart.Activities[act], halfStep.Activities[act], periodFinish.Activities[act]);
                    // Each duration uses its own snapshot's data date and calendars, so a calendar
                    // revision shows in finishDuration.
                    var startDuration = computeAtCompleteDuration(periodStart.DataDate, before, periodStart.Calendars);
                    var halfStepDuration = computeAtCompleteDuration(halfStep.DataDate, half, halfStep.Calendars);
                    var finishDuration = computeAtCompleteDuration(periodFinish.DataDate, after, periodFinish.Calendars);
                    var types = AtCompleteDurationEventType.None;
                    // Progress looks only at period start against half step; revisions below look
                    // at half step against finish.
                    if (halfStepDuration != startDuration)
                        types |= impactful.Contains(act) ? AtCompleteDurationEventType.ImpactfulProgressDelayOrRecovery : AtCompleteDurationEventType.NonImpactfulProgressDelayOrRecovery;
                    if (diff.pre.activityCalendarId.rawArrayUnsafe[act] != diff.post.activityCalendarId.rawArrayUnsafe[act]) types |= AtCompleteDurationEventType.ActCalendarRevision;
                    if (diff.pre.activityType.rawArrayUnsafe[act] != diff.post.activityType.rawArrayUnsafe[act]) types |= AtCompleteDurationEventType.ActTypeRevision;
                    if (half.actualStartR != after.actualStartR) types |= AtCompleteDurationEventType.ActStartRevision;
                    if (half.actualFinishR != after.actualFinishR) types |= AtCompleteDurationEventType.ActFinishRevision;
                    // A remaining duration change counts only where actualFinishR equals
                    // int.MaxValue at both the half step and the finish.
                    if (half.actualFinishR == int.MaxValue && after.actualFinishR == int.MaxValue && half.rd != after.rd) types |= AtCompleteDurationEventType.RemDurRevision;
                    // An activity with no flagged type adds no entry. Because the loop counts up,
                    // the entries stay in ascending id order.
                    if (types != AtCompleteDurationEventType.None)
                        events.Add(new ActivityAtCompleteDurationEvents(act, types, halfStepDuration, finishDuration));
                }
                // Every list, even one with no events, ends in this entry with id MaxAct, zero
                // durations and no types.
                events.Add(new ActivityAtCompleteDurationEvents(ActivityAtCompleteDurationEvents.MaxAct, AtCompleteDurationEventType.None, 0, 0));
                // Periods are yielded lazily, so each one is computed only when the caller
                // enumerates to it.
                yield return new KeyValuePair<int, List<ActivityAtCompleteDurationEvents>>(p, events);
            }
        }
    }
}
