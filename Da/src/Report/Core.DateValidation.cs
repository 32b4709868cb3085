/*
 * Builds the diagnostic text shown when a period's computed finish dates disagree with .xer dates
 * or with the net impact. It also walks the schedule's predecessor network backwards from a target
 * activity, either to total remaining durations or to split duration changes into progress and
 * revision parts. The three walks share one pattern: an explicit stack, a visited set, and
 * predecessor relations read as slices of one flat array through per-activity offset/count
 * handles. collectProgressChanges must run before collectRevisionChanges, because it fills the
 * periodStartTraversedActivities set that the second walk consumes by removing entries.
 * XerDateValidationError is an immutable result with field-by-field equality, ordering and
 * hashing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Microsoft.FSharp.Core;
using static Drarotro.Scheduling.Calendars;
using UtilFs.Collections;

namespace Da.Report;

public static partial class Core
{
    /// <summary>
    /// Assembles a multi-paragraph message from the four check flags. Each failed check adds one
    /// paragraph followed by a blank line, and a closing request sentence is always appended. All
    /// date offsets are minutes from baseDate, so a cumStart of 2880 prints as baseDate plus two
    /// days. unitVar is not read.
    /// </summary>
    internal static string dateValidationMessage(Arrows.Core.PartitionedDataset partitioned, DateTime baseDate, FSharpValueOption<string> targetActivityIdString, int idx, Simulation.DiffSimulation sim, TargetFinishStats targetFinishStats, int cumStart, int cumFinish, int impactUnaccountedFor, FSharpValueOption<int> xerCumStart, FSharpValueOption<int> xerCumFinish, bool startMatchesPrevFinish, bool startDatesMatch, bool finishDatesMatch, bool netAgreesWithDates, Unit unitVar)
    {
        var sb = new StringBuilder();

        if (!startMatchesPrevFinish)
        {
            // The previous period's end date is its initial target finish plus that period's net
            // change. This reads entry idx - 1, so this branch needs idx of at least 1. The period
            // root's NodeType is cast to TimelinePeriod and throws InvalidCastException if it is
            // another node kind.
            var prev = partitioned.simulated.simulations.rawArrayUnsafe[idx - 1].initialTargetFinish + ((TimelineNodeType.TimelinePeriod)partitioned.timeline.periodRoots.rawArrayUnsafe[idx - 1].NodeType).item.stats.net;
            sb.AppendLine($"The calculated target finish date at the end of the previous period ({baseDate.AddMinutes(prev)}) does not match the calculated target finish date at the start of the current period ({baseDate.AddMinutes(cumStart)}).")
                .AppendLine();
        }

        if (!startDatesMatch)
        {
            // With a target activity, the message names it and speaks of its target finish;
            // without one, it uses the project finish wording. Both branches read
            // xerCumStart.Value, so a start mismatch must come with a xerCumStart value.
            if (targetActivityIdString.IsSome)
            {
                var actId = targetActivityIdString.Item;
                sb.Append($"Calculated target finish date at period start is {baseDate.AddMinutes(cumStart)}, which does not match xer date for activity '{actId}' of {baseDate.AddMinutes(xerCumStart.Value)}. ")
                    .AppendLine($"Please verify that the .xer file ({sim.diff.pre.xerProject.ContainingFile}) has up-to-date dates (i.e. the schedule was recalculated before exporting).")
                    .AppendLine();
            }
            else
            {
                sb.Append($"Calculated project finish date at period start is {baseDate.AddMinutes(cumStart)}, which does not match xer date of {baseDate.AddMinutes(xerCumStart.Value)}. ")
                    .AppendLine($"Please verify that the .xer file ({sim.diff.pre.xerProject.ContainingFile}) has up-to-date dates (i.e. the schedule was recalculated before exporting).")
                    .AppendLine();
            }
        }

        // Mirrors the start-date check for the period finish. It names the post-period .xer file
        // instead of the pre-period one and reads xerCumFinish.Value.
        if (!finishDatesMatch)
        {
            if (targetActivityIdString.IsSome)
            {
                var actId = targetActivityIdString.Item;
                sb.Append($"Calculated target finish date at period finish is {baseDate.AddMinutes(cumFinish)}, which does not match xer date for activity '{actId}' of {baseDate.AddMinutes(xerCumFinish.Value)}. ")
                    .AppendLine($"Please verify that the .xer file ({sim.diff.post.xerProject.ContainingFile}) has up-to-date dates (i.e. the schedule was recalculated before exporting).")
                    .AppendLine();
            }
            else
            {
                sb.Append($"Calculated project finish date at period finish is {baseDate.AddMinutes(cumFinish)}, which does not match xer date of {baseDate.AddMinutes(xerCumFinish.Value)}. ")
                    .AppendLine($"Please verify that the .xer file ({sim.diff.post.xerProject.ContainingFile}) has up-to-date dates (i.e. the schedule was recalculated before exporting).")
                    .AppendLine();
            }
        }

        // Only one of these two paragraphs is written. A disagreement between net impact and dates
        // takes precedence, and unassigned impact is reported only when the net agrees.
        if (!netAgreesWithDates || impactUnaccountedFor > 0)
        {
            if (!netAgreesWithDates)
            {
                // Minutes become days by dividing by 1440 and formatting with at most one decimal:
                // a net of 2160 shows as 1.5 and 2880 shows as 2.
                sb.AppendLine($"The calculated net impact to the target finish date ({(targetFinishStats.net / 1440d).ToString("0.#")} days) does not match the actual delta of that date from period start to period finish ({((cumFinish - cumStart) / 1440d).ToString("0.#")} days).")
                    .AppendLine();
            }
            else if (impactUnaccountedFor > 0)
            {
                // An impactUnaccountedFor of 720 minutes prints as 0.5 days; zero or negative
                // values never reach this branch.
                sb.AppendLine("There are " + (impactUnaccountedFor / 1440d).ToString("0.#") + " days of impact in this period that have not been assigned a cause).")
                    .AppendLine();
            }
        }

        // The same condition picks the closing line: these two problems get an unconditional
        // request for contact, while date mismatches alone get the conditional wording.
        if (!netAgreesWithDates || impactUnaccountedFor > 0)
        {
            sb.Append("Please contact Belrovel.");
        }
        else
        {
            sb.Append("Please contact Belrovel if the source of the problem is not apparent.");
        }

        return sb.ToString();
    }

    // Walk backwards from targetActivityId collecting predecessors
    internal static void onlyIncompleteActivities(FSharpValueOption<int> targetActivityId, Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule, Types.ScheduleSnapshot snap, TypedIndexArray<bool> actExists, TypedIndexArray<int> actRemDur, FSharpRef<long> totalRemDur, Unit unitVar)
    {
        // Reads targetActivityId.Item without checking IsSome. The start activity is pushed only
        // when it exists and has no actual finish, which the snapshot marks with int.MaxValue;
        // otherwise the stack stays empty and nothing is summed.
        var actId = targetActivityId.Item;
        // visited guards pushes, so each predecessor enters the stack at most once even where
        // several paths converge on it.
        var visited = new HashSet<int>();
        var stack = new Stack<int>();
        if ((snap.activityExists.rawArrayUnsafe[actId] && snap.activityActualFinish.rawArrayUnsafe[actId] == int.MaxValue))
        {
            stack.Push(actId);
        }
        // Traversal passes through any existing activity, finished or not, so completed
        // predecessors still lead on to their own predecessors.
        var isTraversable = snap.activityExists;
        var relsHandleByActId = unifiedSchedule.network.unifiedPredHandles;
        // Predecessor relations for all activities live in one flat array. Each activity's handle
        // gives the offset and count of its slice, read through a Span so slicing copies nothing.
        var unifiedSpan = unifiedSchedule.network.unifiedPredRels.rawArrayUnsafe.AsSpan();
        while (stack.Count > 0)
        {
            var fromId = stack.Pop();
            // The sum uses the caller's actExists and actRemDur arrays, not the snapshot, so the
            // caller decides which visited activities contribute. totalRemDur is only added to,
            // never reset, so its starting value is the caller's. For example, two contributing
            // activities with 480 and 600 minutes add 1080.
            if (actExists.rawArrayUnsafe[fromId])
            {
                // Each duration is widened to long before adding, so a total of many int durations
                // does not wrap.
                long rem = actRemDur.rawArrayUnsafe[fromId];
                totalRemDur.contents = totalRemDur.contents + rem;
            }
            var handle = relsHandleByActId.rawArrayUnsafe[fromId];
            var rels = unifiedSpan.Slice(handle.offset, handle.count);
            for (int i = 0; i < rels.Length; i = i + 1)
            {
                var rel = rels[i];
                var predId = rel.predActId;
                if (isTraversable.rawArrayUnsafe[predId] && visited.Add(rel.predActId))
                {
                    stack.Push(rel.predActId);
                }
            }
        }
    }

    // Phase 1
    internal static void collectProgressChanges(FSharpValueOption<int> targetActivityId, Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule, Types.ScheduleSnapshot periodStartSnapshot, ScheduleCaching.CachedScheduleInputsAndOutputs halfStepInputsOutputs, HashSet<int> periodStartTraversedActivities, FSharpRef<long> progressIncreases, FSharpRef<long> progressDecreases, long[] changeByActivity, Unit unitVar)
    {
        // Runs the same backward walk over the period-start snapshot. Only activities that exist
        // and are unfinished there are counted, while finished ones are still passed through to
        // reach their predecessors.
        var actId = targetActivityId.Item;
        var visited = new HashSet<int>();
        var stack = new Stack<int>();
        if ((periodStartSnapshot.activityExists.rawArrayUnsafe[actId] && periodStartSnapshot.activityActualFinish.rawArrayUnsafe[actId] == int.MaxValue))
        {
            stack.Push(actId);
        }
        var isTraversable = periodStartSnapshot.activityExists;
        var relsHandleByActId = unifiedSchedule.network.unifiedPredHandles;
        var unifiedSpan = unifiedSchedule.network.unifiedPredRels.rawArrayUnsafe.AsSpan();
        while (stack.Count > 0)
        {
            var fromId = stack.Pop();
            if ((periodStartSnapshot.activityExists.rawArrayUnsafe[fromId] && periodStartSnapshot.activityActualFinish.rawArrayUnsafe[fromId] == int.MaxValue))
            {
                // Every counted activity is recorded for collectRevisionChanges, which removes the
                // ones it matches. This walk must therefore finish first.
                periodStartTraversedActivities.Add(fromId);
                // halfStepInputsOutputs supplies each activity's input remaining duration, which
                // is compared here with the period-start snapshot's value.
                var inputs = halfStepInputsOutputs.inputs.activities.rawArrayUnsafe[fromId];
                long rem = periodStartSnapshot.activityRemainingDuration.rawArrayUnsafe[fromId];
                long inputRem = inputs.remainingDuration;
                // Each activity's change too, where the caller asks for it.
                if (changeByActivity != null) changeByActivity[fromId] = inputRem - rem;
                // For example, snapshot rem 480 and input rem 600 add 120 to progressIncreases and
                // store 120 per activity. Rem 600 and input rem 480 add 120 to progressDecreases
                // and store -120. Equal values change neither total.
                if (rem < inputRem)
                {
                    progressIncreases.contents = progressIncreases.contents + (inputRem - rem);
                }
                else if (rem > inputRem)
                {
                    progressDecreases.contents = progressDecreases.contents + (rem - inputRem);
                }
            }
            var handle = relsHandleByActId.rawArrayUnsafe[fromId];
            var rels = unifiedSpan.Slice(handle.offset, handle.count);
            for (int i = 0; i < rels.Length; i = i + 1)
            {
                var rel = rels[i];
                var predId = rel.predActId;
                if (isTraversable.rawArrayUnsafe[predId] && visited.Add(rel.predActId))
                {
                    stack.Push(rel.predActId);
                }
            }
        }
    }

    // Phase 2
    internal static void collectRevisionChanges(FSharpValueOption<int> targetActivityId, Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule, ScheduleCaching.CachedScheduleInputsAndOutputs halfStepInputsOutputs, Types.ScheduleSnapshot periodFinishSnapshot, HashSet<int> periodStartTraversedActivities, FSharpRef<long> revisionIncreases, FSharpRef<long> revisionDecreases, long[] changeByActivity, Unit unitVar)
    {
        // Walks from the target over the period-finish snapshot and handles every reached
        // activity, not just unfinished ones. The counters are only added to, never cleared.
        var actId = targetActivityId.Item;
        var visited = new HashSet<int>();
        var stack = new Stack<int>();
        if ((periodFinishSnapshot.activityExists.rawArrayUnsafe[actId] && periodFinishSnapshot.activityActualFinish.rawArrayUnsafe[actId] == int.MaxValue))
        {
            stack.Push(actId);
        }
        var isTraversable = periodFinishSnapshot.activityExists;
        var relsHandleByActId = unifiedSchedule.network.unifiedPredHandles;
        var unifiedSpan = unifiedSchedule.network.unifiedPredRels.rawArrayUnsafe.AsSpan();
        while (stack.Count > 0)
        {
            var fromId = stack.Pop();
            var inputs = halfStepInputsOutputs.inputs.activities.rawArrayUnsafe[fromId];
            bool removedFromUpstream;
            // Only activities whose exists_activityConstraint has its sign bit set are matched
            // against the Phase 1 set. Remove both tests and consumes the entry, so an activity
            // matched here is not matched again, and entries still in the set afterwards are those
            // this walk never matched.
            if ((inputs.exists_activityConstraint & int.MinValue) != 0)
            {
                removedFromUpstream = periodStartTraversedActivities.Remove(fromId);
            }
            else
            {
                removedFromUpstream = false;
            }
            // Unfinished means existing with an actual finish of int.MaxValue, the same test Phase
            // 1 applies at period start.
            var isIncomplete = (periodFinishSnapshot.activityExists.rawArrayUnsafe[fromId] && periodFinishSnapshot.activityActualFinish.rawArrayUnsafe[fromId] == int.MaxValue);
            // The per-activity change is the finish remaining duration (0 if finished) minus the
            // input remaining duration (0 if unmatched). For example, an unmatched activity with
            // 300 left stores 300, and a matched but finished one with input 200 stores -200. If
            // the same array was passed to Phase 1, entries for activities reached here overwrite
            // Phase 1's values.
            if (changeByActivity != null) changeByActivity[fromId] = (isIncomplete ? periodFinishSnapshot.activityRemainingDuration.rawArrayUnsafe[fromId] : 0) - (removedFromUpstream ? inputs.remainingDuration : 0);
            // There are four cases. Matched and unfinished adds the difference to one total (input
            // 600 and finish 480 add 120 to revisionDecreases). Matched only adds the whole input
            // duration to revisionDecreases. Unfinished only adds the whole finish duration to
            // revisionIncreases. Neither leaves the totals unchanged.
            if (removedFromUpstream && isIncomplete)
            {
                long inputRem = inputs.remainingDuration;
                long rem = periodFinishSnapshot.activityRemainingDuration.rawArrayUnsafe[fromId];
                if (inputRem < rem)
                {
                    revisionIncreases.contents = revisionIncreases.contents + (rem - inputRem);
                }
                else if (inputRem > rem)
                {
                    revisionDecreases.contents = revisionDecreases.contents + (inputRem - rem);
                }
            }
            else if (removedFromUpstream)
            {
                revisionDecreases.contents = revisionDecreases.contents + inputs.remainingDuration;
            }
            else if (isIncomplete)
            {
                revisionIncreases.contents = revisionIncreases.contents + periodFinishSnapshot.activityRemainingDuration.rawArrayUnsafe[fromId];
            }
            // Predecessors are expanded for every popped activity, whether or not it was counted.
            var handle = relsHandleByActId.rawArrayUnsafe[fromId];
            var rels = unifiedSpan.Slice(handle.offset, handle.count);
            for (int i = 0; i < rels.Length; i = i + 1)
            {
                var rel = rels[i];
                var predId = rel.predActId;
                if (isTraversable.rawArrayUnsafe[predId] && visited.Add(rel.predActId))
                {
                    stack.Push(rel.predActId);
                }
            }
        }
    }

    // The result of validating an .xer file's date fields against what the engine
    // actually computed.
    [Serializable]
    public sealed class XerDateValidationError : IEquatable<XerDateValidationError>, IStructuralEquatable, IComparable<XerDateValidationError>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Stores all eight values as given, with no checks; a null firstMismatchingActivities
        /// makes HasMismatchingActivities throw.
        /// </summary>
        public XerDateValidationError(FSharpValueOption<DateTime> projectFinishXerDate, DateTime projectFinishActualDate, MismatchingActivity[] firstMismatchingActivities, int totalMismatchingActivities, FSharpValueOption<DateTime> targetFinishXerDate, DateTime targetFinishActualDate, bool wasRdaConversionPresent, bool wasActivityAlignmentPresent)
        {
            this.projectFinishXerDate = projectFinishXerDate;
            this.projectFinishActualDate = projectFinishActualDate;
            this.firstMismatchingActivities = firstMismatchingActivities;
            this.totalMismatchingActivities = totalMismatchingActivities;
            this.targetFinishXerDate = targetFinishXerDate;
            this.targetFinishActualDate = targetFinishActualDate;
            this.wasRdaConversionPresent = wasRdaConversionPresent;
            this.wasActivityAlignmentPresent = wasActivityAlignmentPresent;
        }

        /// <summary>
        /// When this is ValueNone, IsProjectFinishMismatch is false whatever
        /// projectFinishActualDate holds.
        /// </summary>
        public FSharpValueOption<DateTime> projectFinishXerDate { get; }

        public DateTime projectFinishActualDate { get; }

        /// <summary>
        /// The array length and totalMismatchingActivities are set independently;
        /// HasMismatchingActivities looks only at the array.
        /// </summary>
        public MismatchingActivity[] firstMismatchingActivities { get; }

        public int totalMismatchingActivities { get; }

        public FSharpValueOption<DateTime> targetFinishXerDate { get; }

        public DateTime targetFinishActualDate { get; }

        public bool wasRdaConversionPresent { get; }

        public bool wasActivityAlignmentPresent { get; }

        public bool HasMismatchingActivities => firstMismatchingActivities.Length > 0;

        /// <summary>
        /// DateTime equality compares ticks only, so dates with the same ticks but a different Kind
        /// count as matching.
        /// </summary>
        public bool IsProjectFinishMismatch =>
            projectFinishXerDate.IsSome && !DateTime.Equals(projectFinishXerDate.Value, projectFinishActualDate);

        public bool IsTargetFinishMismatch =>
            targetFinishXerDate.IsSome && !DateTime.Equals(targetFinishXerDate.Value, targetFinishActualDate);

        public override string ToString()
        {
            // Formats through F#'s printf machinery with the %+A specifier.
            var format = new PrintfFormat<FSharpFunc<XerDateValidationError, string>, Unit, string, string, XerDateValidationError>("%+A");
            return ExtraTopLevelOperators.PrintFormatToString(format).Invoke(this);
        }

        /// <summary>
        /// Compares fields in declaration order and returns the first non-zero result, so
        /// projectFinishXerDate dominates and wasActivityAlignmentPresent only breaks full ties.
        /// The option and array fields go through the supplied comparer, and the array is compared
        /// structurally rather than by reference.
        /// </summary>
        private int compareFields(XerDateValidationError other, IComparer comparer)
        {
            var c = LanguagePrimitives.GenericComparisonWithComparer(comparer, projectFinishXerDate, other.projectFinishXerDate);
            if (c != 0) return c;
            c = DateTime.Compare(projectFinishActualDate, other.projectFinishActualDate);
            if (c != 0) return c;
            c = LanguagePrimitives.GenericComparisonWithComparer(comparer, firstMismatchingActivities, other.firstMismatchingActivities);
            if (c != 0) return c;
            c = totalMismatchingActivities.CompareTo(other.totalMismatchingActivities);
            if (c != 0) return c;
            c = LanguagePrimitives.GenericComparisonWithComparer(comparer, targetFinishXerDate, other.targetFinishXerDate);
            if (c != 0) return c;
            c = DateTime.Compare(targetFinishActualDate, other.targetFinishActualDate);
            if (c != 0) return c;
            c = wasRdaConversionPresent.CompareTo(other.wasRdaConversionPresent);
            if (c != 0) return c;
            return wasActivityAlignmentPresent.CompareTo(other.wasActivityAlignmentPresent);
        }

        /// <summary>
        /// A null argument sorts before this instance, giving 1.
        /// </summary>
        public int CompareTo(XerDateValidationError obj)
        {
            if (obj is null)
            {
                return 1;
            }
            return compareFields(obj, LanguagePrimitives.GenericComparer);
        }

        /// <summary>
        /// The cast throws InvalidCastException for an object of another type; null passes through
        /// the cast and yields 1.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((XerDateValidationError)obj);

        public int CompareTo(object obj, IComparer comp)
        {
            var that = (XerDateValidationError)obj;
            if (that is null)
            {
                return 1;
            }
            return compareFields(that, comp);
        }

        /// <summary>
        /// Mixes one field hash into the running value with shifts and an added constant, so the
        /// order of combination changes the result.
        /// </summary>
        private static int combineHash(int acc, int hash) => -1640531527 + hash + ((acc << 6) + (acc >> 2));

        /// <summary>
        /// Fields are combined in reverse declaration order, starting from 0. Equal instances share
        /// every field, so they also share this hash.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            var hash = 0;
            hash = combineHash(hash, wasActivityAlignmentPresent ? 1 : 0);
            hash = combineHash(hash, wasRdaConversionPresent ? 1 : 0);
            hash = combineHash(hash, targetFinishActualDate.GetHashCode());
            hash = combineHash(hash, LanguagePrimitives.GenericHashWithComparer(comp, targetFinishXerDate));
            hash = combineHash(hash, totalMismatchingActivities);
            hash = combineHash(hash, LanguagePrimitives.GenericHashWithComparer(comp, firstMismatchingActivities));
            hash = combineHash(hash, projectFinishActualDate.GetHashCode());
            return combineHash(hash, LanguagePrimitives.GenericHashWithComparer(comp, projectFinishXerDate));
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Field-by-field equality over the same fields as compareFields. Options and the array go
        /// through comp, and the array is compared element by element rather than by reference.
        /// </summary>
        public bool Equals(XerDateValidationError obj, IEqualityComparer comp)
        {
            if (obj is null)
            {
                return false;
            }
            return LanguagePrimitives.GenericEqualityWithComparer(comp, projectFinishXerDate, obj.projectFinishXerDate)
                && DateTime.Equals(projectFinishActualDate, obj.projectFinishActualDate)
                && LanguagePrimitives.GenericEqualityWithComparer(comp, firstMismatchingActivities, obj.firstMismatchingActivities)
                && totalMismatchingActivities == obj.totalMismatchingActivities
                && LanguagePrimitives.GenericEqualityWithComparer(comp, targetFinishXerDate, obj.targetFinishXerDate)
                && DateTime.Equals(targetFinishActualDate, obj.targetFinishActualDate)
                && wasRdaConversionPresent == obj.wasRdaConversionPresent
                && wasActivityAlignmentPresent == obj.wasActivityAlignmentPresent;
        }

        /// <summary>
        /// An object of another type, or null, gives false instead of throwing.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is XerDateValidationError that && Equals(that, comp);

        /// <summary>
        /// Uses GenericEqualityER instead of a supplied comparer for the option and array fields;
        /// the other fields are compared directly, as in the comparer overload.
        /// </summary>
        public bool Equals(XerDateValidationError obj)
        {
            if (obj is null)
            {
                return false;
            }
            return LanguagePrimitives.GenericEqualityER(projectFinishXerDate, obj.projectFinishXerDate)
                && DateTime.Equals(projectFinishActualDate, obj.projectFinishActualDate)
                && LanguagePrimitives.GenericEqualityER(firstMismatchingActivities, obj.firstMismatchingActivities)
                && totalMismatchingActivities == obj.totalMismatchingActivities
                && LanguagePrimitives.GenericEqualityER(targetFinishXerDate, obj.targetFinishXerDate)
                && DateTime.Equals(targetFinishActualDate, obj.targetFinishActualDate)
                && wasRdaConversionPresent == obj.wasRdaConversionPresent
                && wasActivityAlignmentPresent == obj.wasActivityAlignmentPresent;
        }

        /// <summary>
        /// Routes through the typed Equals, so it agrees with GetHashCode.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is XerDateValidationError that && Equals(that);
    }

    [Serializable]
    public sealed partial class DateAligmentValidationError : IEquatable<DateAligmentValidationError>, IStructuralEquatable, IComparable<DateAligmentValidationError>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Declares the same equality and comparison interfaces as XerDateValidationError, over two
        /// internal DateTime fields that code in the same assembly can set directly.
        /// </summary>
        internal DateTime _completedXer;
        internal DateTime _completedUtc;
    }
}
