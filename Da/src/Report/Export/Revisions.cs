/*
 * Tracks how each activity's at complete duration changes from period to period, and writes the
 * revision tables of the Excel report. precomputeTableMetadata merges per-period event lists, each
 * ordered by activity, into one period-ordered array per activity and stores them in
 * PrecomputedMetadata. addAtCompleteDurationCells then queries those arrays through
 * ActivityAtCompleteDurationEventSequence for the previous, current, next and last values, and
 * links each change to the sheet that explains it. Events are packed into one int word, with the
 * flag type above bit 23 and the period or activity below it. The other helpers write header rows,
 * titles, description boxes, sidebar entries and one row per activity, relationship or calendar
 * change; they advance shared row and column counters passed by reference and record the widest
 * measured text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.FSharp.Core;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Style;
using UtilFs.Collections;
using Drarotro;
using Drarotro.Scheduling;
using static Drarotro.Scheduling.Calendars;
using Da.Shared;
using Da.Cs;
using static Da.Report.Core;
using Color = System.Drawing.Color;

namespace Da.Report.Export
{
    /// <summary>
    /// Helpers for the revisions report: tracking of "at complete duration" events per activity and period,
    /// and writers for the revision tables of the Excel workbooks.
    /// </summary>
    public static partial class Revisions
    {
        /// <summary>
        /// Computes the at complete duration of an activity: the working minutes from its actual start to its actual finish
        /// (or to the data date when it is not finished), plus its remaining duration.
        /// </summary>
        public static int computeAtCompleteDuration(int dataDate, ActivityInputs activity, TypedIndexArray<ProcessedCalendar> calendars)
        {
            // Elapsed working minutes run from the actual start to the actual finish, or to the
            // data date while the activity is unfinished. int.MaxValue marks an unset date, so an
            // unstarted activity has no elapsed time. Example: started, unfinished, 960 working
            // minutes up to the data date and 480 remaining gives 960 + 480 = 1440.
            var elapsed =
                activity.actualStartR < int.MaxValue
                    ? calendars.rawArrayUnsafe[activity.calendarId].GetWorkingMinutesBetween(activity.actualStartR, activity.actualFinishR < int.MaxValue ? activity.actualFinishR : dataDate)
                    : 0;
            // For an activity that has not started, the result is just its remaining duration.
            return elapsed + activity.remainingDuration;
        }

        /// <summary>
        /// Kinds of revision events that can affect the at complete duration of an activity.
        /// </summary>
        [Flags]
        public enum AtCompleteDurationEventType : int
        {
            /// <summary>
            /// No event.
            /// </summary>
            None = 0,
            /// <summary>
            /// A progress delay or recovery that impacts the at complete duration.
            /// </summary>
            ImpactfulProgressDelayOrRecovery = 1,
            /// <summary>
            /// A progress delay or recovery that does not impact the at complete duration.
            /// </summary>
            NonImpactfulProgressDelayOrRecovery = 2,
            /// <summary>
            /// The activity's calendar was revised.
            /// </summary>
            ActCalendarRevision = (1 << 2),
            /// <summary>
            /// The activity's type was revised.
            /// </summary>
            ActTypeRevision = (1 << 3),
            /// <summary>
            /// The activity's actual start was revised.
            /// </summary>
            ActStartRevision = (1 << 4),
            /// <summary>
            /// The activity's actual finish was revised.
            /// </summary>
            ActFinishRevision = (1 << 5),
            /// <summary>
            /// The activity's remaining duration was revised.
            /// </summary>
            RemDurRevision = (1 << 6),
            /// <summary>
            /// Informational only; no linked revision sheet.
            /// </summary>
            InfoOnly = (1 << 7),
        }

        /// <summary>
        /// Queries over the per-activity, period-ordered sequences of packed at complete duration events.
        /// </summary>
        public static class ActivityAtCompleteDurationEventSequence
        {
            /// <summary>
            /// Mask of both progress kinds. In this class, an event whose type falls in this mask
            /// is read at its half-step at complete duration. Every other type is read at its
            /// period-finish value.
            /// </summary>
            const AtCompleteDurationEventType progressDelayOrRecovery =
                AtCompleteDurationEventType.ImpactfulProgressDelayOrRecovery | AtCompleteDurationEventType.NonImpactfulProgressDelayOrRecovery;

            /// <summary>
            /// Keeps only the highest set flag of [types].
            /// </summary>
            static AtCompleteDurationEventType highestEventType(AtCompleteDurationEventType types) =>
                types == AtCompleteDurationEventType.None
                    ? AtCompleteDurationEventType.None
                    : (AtCompleteDurationEventType)(1 << (31 - BitOperations.LeadingZeroCount((uint)types)));

            /// <summary>
            /// Keeps only the lowest set flag of [types].
            /// </summary>
            static AtCompleteDurationEventType lowestEventType(AtCompleteDurationEventType types) =>
                (AtCompleteDurationEventType)((int)types & -(int)types);

            /// <summary>
            /// Evaluates the event preceding [event] in [sequence]. For the first element of the sequence the value is taken
            /// from the schedule at the period start (for progress events) or from the event's own half-step value.
            /// </summary>
            internal static AtCompleteDurationEvent evaluateSequencedEvent(AtCompleteDurationEventType eventType, int act, ScheduleCaching.CachedScheduleInputsAndOutputs periodStartInputsOutputs, PeriodAtCompleteDurationEvents[] sequence, int idx, PeriodAtCompleteDurationEvents @event)
            {
                // The first entry has no predecessor in the sequence, so a baseline is built
                // instead. The baseline is tagged InfoOnly, which addAtCompleteDurationCells
                // writes as a plain value with no sheet link.
                if (idx == 0)
                {
                    var period = @event.Period;

                    // For progress events, the baseline is the at complete duration of the
                    // schedule at the period start. It uses the same formula as
                    // computeAtCompleteDuration, with the activity's rd as the remaining part.
                    if ((eventType & progressDelayOrRecovery) != 0)
                    {
                        var dataDate = periodStartInputsOutputs.inputs.dataDate;
                        var activities = periodStartInputsOutputs.inputs.activities;
                        var act_s = activities.rawArrayUnsafe[act];
                        var calendars = periodStartInputsOutputs.inputs.calendars;
                        // Example: actual start set, no actual finish, 600 working minutes from
                        // the start to the period-start data date, and rd of 300 gives 600 + 300 =
                        // 900 minutes.
                        var atCompleteDuration = (act_s.actualStartR < int.MaxValue ? calendars.rawArrayUnsafe[act_s.calendarId].GetWorkingMinutesBetween(act_s.actualStartR, act_s.actualFinishR < int.MaxValue ? act_s.actualFinishR : dataDate) : 0) + act_s.rd;
                        return new AtCompleteDurationEvent(period, AtCompleteDurationEventType.InfoOnly, atCompleteDuration);
                    }
                    else // otherwise, just copy the half-step value
                    {
                        // For revision types, the entry's own half-step value is used as the
                        // baseline.
                        return new AtCompleteDurationEvent(period, AtCompleteDurationEventType.InfoOnly, @event.HalfStepAtCompleteDuration);
                    }
                }
                else
                {
                    // Flags within one entry are treated as ordered by bit value. So the highest
                    // flag of the preceding entry is the event nearest before this one.
                    var prevEvent = sequence[idx - 1];
                    var subType = highestEventType(prevEvent.EventType);
                    // Example: the previous entry has types ImpactfulProgressDelayOrRecovery |
                    // RemDurRevision (1 | 64 = 65). The highest flag is 64, which is not a
                    // progress kind, so its period-finish value is used.
                    var atCompleteDuration = (subType & progressDelayOrRecovery) != 0 ? prevEvent.HalfStepAtCompleteDuration : prevEvent.PeriodFinishAtCompleteDuration;
                    return new AtCompleteDurationEvent(prevEvent.Period, subType, atCompleteDuration);
                }
            }

            /// <summary>
            /// Gets the events adjacent to the event of type [eventType] in period [period] for the given activity, or none when the
            /// activity has no such event.
            /// </summary>
            public static FSharpValueOption<AdjacentEvents> getAdjacentEvents(int period, AtCompleteDurationEventType eventType, int act, ScheduleCaching.CachedScheduleInputsAndOutputs periodStartInputsOutputs, PrecomputedMetadata metadata)
            {
                // Activities that had no events keep a null slot after precomputeTableMetadata,
                // hence the check below.
                var sequence = metadata.activityAtCompleteDurationEvents.rawArrayUnsafe[act];

                // no events at all for this activity
                if (sequence == null) return FSharpValueOption<AdjacentEvents>.ValueNone;

                // linear search for the first matching event
                FSharpValueOption<int> index = FSharpValueOption<int>.ValueNone;
                // Linear scan for the first entry in [period] that shares at least one flag with
                // [eventType]. Setting i to int.MaxValue ends the loop, so index keeps the first
                // match.
                int i = 0;
                while (i < sequence.Length)
                {
                    var e = sequence[i];
                    if (e.Period == period && (e.EventType & eventType) != 0)
                    {
                        index = FSharpValueOption<int>.NewValueSome(i);
                        i = int.MaxValue; // found it, stop
                    }
                    else i = i + 1;
                }

                // The option is passed on as it is. evaluateAdjacentEvents reads its value without
                // a check, so it must be Some.
                if (index.IsSome)
                {
                    return evaluateAdjacentEvents(period, eventType, act, periodStartInputsOutputs, sequence, index);
                }
                else return FSharpValueOption<AdjacentEvents>.ValueNone;
            }

            /// <summary>
            /// Returns the last event of the activity's sequence, unless it is an event of type [eventType] in period [period] itself,
            /// in which case (as when there are no events) [AtCompleteDurationEvent.Empty] is returned.
            /// </summary>
            public static AtCompleteDurationEvent getLastEventAfter(int period, AtCompleteDurationEventType eventType, int act, PrecomputedMetadata metadata)
            {
                // Null and empty sequences both give Empty, whose None type makes
                // addAtCompleteDurationCells leave the last-change cells blank.
                var sequence = metadata.activityAtCompleteDurationEvents.rawArrayUnsafe[act];
                if (sequence == null || sequence.Length == 0) return AtCompleteDurationEvent.Empty;
                // Only the last entry is examined, and of its flags only the highest, in the same
                // way evaluateSequencedEvent reads a preceding entry.
                var e = sequence[sequence.Length - 1];
                var lastEventType = highestEventType(e.EventType);

                // If that last event is the one being reported (same period, and its highest flag
                // is among the requested ones), nothing follows it, so Empty is returned. Example:
                // last entry in period 3 with flags 4 | 64, and a request for RemDurRevision (64)
                // in period 3: the highest flag is 64, it overlaps, so the result is Empty.
                if (e.Period == period && (lastEventType & eventType) != 0) return AtCompleteDurationEvent.Empty;

                // Progress kinds report the half-step value; all other kinds report the
                // period-finish value.
                var atCompleteDuration = (lastEventType & progressDelayOrRecovery) != 0 ? e.HalfStepAtCompleteDuration : e.PeriodFinishAtCompleteDuration;
                return new AtCompleteDurationEvent(e.Period, lastEventType, atCompleteDuration);
            }

            /// <summary>
            /// Builds the previous event, the current at complete duration and the next event around the matched entry of [sequence].
            /// </summary>
            internal static FSharpValueOption<AdjacentEvents> evaluateAdjacentEvents(int period, AtCompleteDurationEventType eventType, int act, ScheduleCaching.CachedScheduleInputsAndOutputs periodStartInputsOutputs, PeriodAtCompleteDurationEvents[] sequence, FSharpValueOption<int> matchValue)
            {
                // Precondition: matchValue is Some, since Item is read unchecked. index is the
                // position of the matched entry in [sequence].
                var index = matchValue.Item;
                var e = sequence[index];
                var storedTypes = e.EventType;

                // previous: highest stored type below the lowest requested type, or else the preceding entry
                var lowestRequested = lowestEventType(eventType);
                // This keeps the flags of the matched entry that lie strictly below the lowest
                // requested flag; lowestRequested - 1 sets every lower bit. Example: stored 1 | 4
                // | 64 = 69 and requested 4 gives 69 & 3 = 1, so the previous event is
                // ImpactfulProgressDelayOrRecovery in this same period.
                var below = (AtCompleteDurationEventType)((uint)storedTypes & ((uint)lowestRequested - 1u));
                var prevType = highestEventType(below);

                AtCompleteDurationEvent prev;
                // If the entry has no lower flag, the previous event comes from the sequence: the
                // preceding entry, or a baseline when this is the first entry.
                if (prevType == AtCompleteDurationEventType.None)
                {
                    prev = evaluateSequencedEvent(eventType, act, periodStartInputsOutputs, sequence, index, e);
                }
                else
                {
                    // A lower flag in the same entry becomes the previous event. It is dated in
                    // [period] and valued by its kind: half-step for progress kinds, period-finish
                    // otherwise.
                    prev = new AtCompleteDurationEvent(period, prevType, (prevType & progressDelayOrRecovery) != 0 ? e.HalfStepAtCompleteDuration : e.PeriodFinishAtCompleteDuration);
                }

                // next: lowest stored type above the highest requested type, or else the following entry
                var highestRequested = (uint)highestEventType(eventType);
                // This keeps the flags strictly above the highest requested one. OR-ing the
                // highest flag with itself minus one covers that flag and every lower bit, and the
                // complement keeps the rest. Example: stored 69 and requested 4 gives 4 | 3 = 7,
                // then 69 & ~7 = 64, so the next event is RemDurRevision.
                var above = (AtCompleteDurationEventType)((uint)storedTypes & ~(highestRequested | (highestRequested - 1u)));
                var nextType = lowestEventType(above);

                AtCompleteDurationEvent next;
                if (nextType == AtCompleteDurationEventType.None)
                {
                    // The last entry of the sequence with no higher flag has no following event,
                    // so Empty is used.
                    if (index == sequence.Length - 1)
                    {
                        next = AtCompleteDurationEvent.Empty;
                    }
                    else
                    {
                        // Otherwise the next event is the lowest flag of the following entry. This
                        // mirrors how the highest flag of a preceding entry is chosen for the
                        // previous event.
                        var following = sequence[index + 1];
                        var followingType = lowestEventType(following.EventType);
                        next = new AtCompleteDurationEvent(following.Period, followingType, (followingType & progressDelayOrRecovery) != 0 ? following.HalfStepAtCompleteDuration : following.PeriodFinishAtCompleteDuration);
                    }
                }
                else
                {
                    // A higher flag in the same entry is valued at the period-finish at complete
                    // duration in this branch, whatever its kind.
                    next = new AtCompleteDurationEvent(period, nextType, e.PeriodFinishAtCompleteDuration);
                }

                // The current value follows the kind rule applied to the requested types: any
                // progress flag in [eventType] selects the half-step value.
                var curr = (eventType & progressDelayOrRecovery) != 0 ? e.HalfStepAtCompleteDuration : e.PeriodFinishAtCompleteDuration;
                return FSharpValueOption<AdjacentEvents>.NewValueSome(new AdjacentEvents(prev, curr, next));
            }
        }

        /// <summary>
        /// Precomputed per-activity event sequences used by the revision tables.
        /// </summary>
        public sealed class PrecomputedMetadata : IEquatable<PrecomputedMetadata>, IStructuralEquatable
        {
            /// <summary>
            /// Indexed by activity. Each element holds that activity's entries in ascending period
            /// order, or is null when the activity has no events.
            /// </summary>
            public TypedIndexArray<PeriodAtCompleteDurationEvents[]> activityAtCompleteDurationEvents { get; }

            public PrecomputedMetadata(TypedIndexArray<PeriodAtCompleteDurationEvents[]> activityAtCompleteDurationEvents) => this.activityAtCompleteDurationEvents = activityAtCompleteDurationEvents;

            /// <summary>
            /// Uses F# structured printing with the "%+A" format, as the other types here do.
            /// </summary>
            public override string ToString() =>
                ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<PrecomputedMetadata, string>, Unit, string, string, PrecomputedMetadata>("%+A")).Invoke(this);

            /// <summary>
            /// Hashing and equality both go through F# generic structural handling of the array, so
            /// instances holding element-wise equal arrays are equal.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) =>
                -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.activityAtCompleteDurationEvents);

            public override int GetHashCode() { return GetHashCode(LanguagePrimitives.GenericEqualityComparer); }

            public bool Equals(PrecomputedMetadata obj, IEqualityComparer comp) =>
                obj != null && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.activityAtCompleteDurationEvents, obj.activityAtCompleteDurationEvents);

            public bool Equals(object obj, IEqualityComparer comp) => obj is PrecomputedMetadata t && Equals(t, comp);

            public bool Equals(PrecomputedMetadata obj) =>
                obj != null && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.activityAtCompleteDurationEvents, obj.activityAtCompleteDurationEvents);

            public override bool Equals(object obj) => obj is PrecomputedMetadata t && Equals(t);
        }

        /// <summary>
        /// Unpacked event, comparable by period, type and at complete duration.
        /// </summary>
        public readonly record struct AtCompleteDurationEvent(int period, AtCompleteDurationEventType eventType, int atCompleteDuration)
            : IComparable<AtCompleteDurationEvent>, IComparable, IStructuralComparable, IStructuralEquatable
        {
            /// <summary>
            /// The value used where no event exists.
            /// </summary>
            public static AtCompleteDurationEvent Empty => new AtCompleteDurationEvent(int.MinValue, AtCompleteDurationEventType.None, int.MinValue);

            public override string ToString() =>
                ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<AtCompleteDurationEvent, string>, Unit, string, string, AtCompleteDurationEvent>("%+A")).Invoke(this);

            /// <summary>
            /// Orders by period, then by the numeric flag value, then by at complete duration.
            /// Empty, whose period is int.MinValue, sorts before any real event.
            /// </summary>
            public int CompareTo(AtCompleteDurationEvent obj)
            {
                var c = period.CompareTo(obj.period);
                if (c != 0) return c;
                c = ((int)eventType).CompareTo((int)obj.eventType);
                if (c != 0) return c;
                return atCompleteDuration.CompareTo(obj.atCompleteDuration);
            }

            public int CompareTo(object obj) => CompareTo((AtCompleteDurationEvent)obj);

            public int CompareTo(object obj, IComparer comp) => CompareTo((AtCompleteDurationEvent)obj);

            public bool Equals(object obj, IEqualityComparer comp) => obj is AtCompleteDurationEvent t && Equals(t);

            /// <summary>
            /// Mixes the fields into the hash in reverse declaration order with shift-and-add
            /// steps. The other structs in this class use the same scheme.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = -1640531527 + (atCompleteDuration + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((int)eventType + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (period + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// The period-ordered sequence of events of one activity.
        /// </summary>
        public readonly record struct AtCompleteDurationEventsSequence(int act, PeriodAtCompleteDurationEvents[] sequence)
            : IComparable<AtCompleteDurationEventsSequence>, IComparable, IStructuralComparable, IStructuralEquatable
        {
            public override string ToString() =>
                ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<AtCompleteDurationEventsSequence, string>, Unit, string, string, AtCompleteDurationEventsSequence>("%+A")).Invoke(this);

            /// <summary>
            /// Orders by activity first, then falls back to F# generic comparison of the two
            /// arrays.
            /// </summary>
            public int CompareTo(AtCompleteDurationEventsSequence obj)
            {
                var c = act.CompareTo(obj.act);
                if (c != 0) return c;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, sequence, obj.sequence);
            }

            public int CompareTo(object obj) => CompareTo((AtCompleteDurationEventsSequence)obj);

            public int CompareTo(object obj, IComparer comp)
            {
                var other = (AtCompleteDurationEventsSequence)obj;
                var c = act.CompareTo(other.act);
                if (c != 0) return c;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, sequence, other.sequence);
            }

            public bool Equals(AtCompleteDurationEventsSequence obj) =>
                act == obj.act && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(sequence, obj.sequence);

            public bool Equals(object obj, IEqualityComparer comp) =>
                obj is AtCompleteDurationEventsSequence t && act == t.act && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, sequence, t.sequence);

            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sequence) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (act + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// The event before, the at complete duration at, and the event after a given event of an activity.
        /// </summary>
        public readonly record struct AdjacentEvents(AtCompleteDurationEvent prev, int currAtCompleteDuration, AtCompleteDurationEvent next)
            : IComparable<AdjacentEvents>, IComparable, IStructuralComparable, IStructuralEquatable
        {
            public override string ToString() =>
                ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<AdjacentEvents, string>, Unit, string, string, AdjacentEvents>("%+A")).Invoke(this);

            public int CompareTo(AdjacentEvents obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

            public int CompareTo(object obj) => CompareTo((AdjacentEvents)obj);

            /// <summary>
            /// Compares prev, then the current value, then next, passing the comparer down to the
            /// event comparisons.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                var other = (AdjacentEvents)obj;
                var c = prev.CompareTo(other.prev, comp);
                if (c != 0) return c;
                c = currAtCompleteDuration.CompareTo(other.currAtCompleteDuration);
                if (c != 0) return c;
                return next.CompareTo(other.next, comp);
            }

            public bool Equals(object obj, IEqualityComparer comp) =>
                obj is AdjacentEvents t && prev.Equals(t.prev, comp) && currAtCompleteDuration == t.currAtCompleteDuration && next.Equals(t.next, comp);

            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = -1640531527 + (next.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (currAtCompleteDuration + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (prev.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Packed event whose word holds the event type in the upper bits and the period in the lower 23 bits.
        /// </summary>
        public readonly struct PeriodAtCompleteDurationEvents : IEquatable<PeriodAtCompleteDurationEvents>, IStructuralEquatable, IComparable<PeriodAtCompleteDurationEvents>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Holds the event flags shifted left by 23, with the period in the low 23 bits. Even
            /// with every flag set, 255 &lt;&lt; 23 stays below the sign bit, so the word is
            /// non-negative and the arithmetic shift in EventType recovers the flags. Periods must
            /// stay below 2^23, or they spill into the flag bits.
            /// </summary>
            public int word { get; }
            /// <summary>
            /// The sequence queries read this value for progress kinds, and
            /// periodFinishAtCompleteDuration for every other kind.
            /// </summary>
            public int halfStepAtCompleteDuration { get; }
            public int periodFinishAtCompleteDuration { get; }

            /// <summary>
            /// Packs and creates a new [PeriodAtCompleteDurationEvents].
            /// </summary>
            public PeriodAtCompleteDurationEvents(int period, AtCompleteDurationEventType eventType, int halfStepAtCompleteDuration, int periodFinishAtCompleteDuration)
            {
                // Example: ActCalendarRevision (4) in period 5 packs to (4 << 23) | 5 = 33554437.
                // Period gives 33554437 & 8388607 = 5, and EventType gives 33554437 >> 23 = 4.
                this.word = ((int)eventType << 23) | period;
                this.halfStepAtCompleteDuration = halfStepAtCompleteDuration;
                this.periodFinishAtCompleteDuration = periodFinishAtCompleteDuration;
            }

            /// <summary>
            /// Unpacks the period from [this.word].
            /// </summary>
            public int Period => this.word & 8388607;
            /// <summary>
            /// Unpacks the event type from [this.word].
            /// </summary>
            public AtCompleteDurationEventType EventType => (AtCompleteDurationEventType)(this.word >> 23);
            /// <summary>
            /// Gets [this.halfStepAtCompleteDuration].
            /// </summary>
            public int HalfStepAtCompleteDuration => halfStepAtCompleteDuration;
            /// <summary>
            /// Gets [this.periodFinishAtCompleteDuration].
            /// </summary>
            public int PeriodFinishAtCompleteDuration => periodFinishAtCompleteDuration;

            /// <summary>
            /// Comparing words puts the flags first, so entries sort by event type before period,
            /// then by the two values.
            /// </summary>
            public int CompareTo(PeriodAtCompleteDurationEvents obj)
            {
                var c = word.CompareTo(obj.word);
                if (c != 0) return c;
                c = halfStepAtCompleteDuration.CompareTo(obj.halfStepAtCompleteDuration);
                if (c != 0) return c;
                return periodFinishAtCompleteDuration.CompareTo(obj.periodFinishAtCompleteDuration);
            }

            public int CompareTo(object obj) => CompareTo((PeriodAtCompleteDurationEvents)obj);

            public int CompareTo(object obj, IComparer comp) => CompareTo((PeriodAtCompleteDurationEvents)obj);

            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = -1640531527 + (periodFinishAtCompleteDuration + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (halfStepAtCompleteDuration + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (word + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            public bool Equals(PeriodAtCompleteDurationEvents obj) =>
                word == obj.word && halfStepAtCompleteDuration == obj.halfStepAtCompleteDuration && periodFinishAtCompleteDuration == obj.periodFinishAtCompleteDuration;

            public bool Equals(object obj, IEqualityComparer comp) => obj is PeriodAtCompleteDurationEvents t && Equals(t);

            public override bool Equals(object obj) => obj is PeriodAtCompleteDurationEvents t && Equals(t);
        }

        /// <summary>
        /// Packed event whose word holds the event type in the upper bits and the activity in the lower 23 bits.
        /// </summary>
        public readonly struct ActivityAtCompleteDurationEvents : IEquatable<ActivityAtCompleteDurationEvents>, IStructuralEquatable, IComparable<ActivityAtCompleteDurationEvents>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Same layout as PeriodAtCompleteDurationEvents, with the activity index in the low 23
            /// bits instead of the period.
            /// </summary>
            public int word { get; }
            public int halfStepAtCompleteDuration { get; }
            public int periodFinishAtCompleteDuration { get; }

            /// <summary>
            /// Packs and creates a new [ActivityAtCompleteDurationEvents].
            /// </summary>
            public ActivityAtCompleteDurationEvents(int act, AtCompleteDurationEventType eventType, int halfStepAtCompleteDuration, int periodFinishAtCompleteDuration)
            {
                // act must not exceed MaxAct, or its high bits would merge into the flag bits.
                this.word = ((int)eventType << 23) | act;
                this.halfStepAtCompleteDuration = halfStepAtCompleteDuration;
                this.periodFinishAtCompleteDuration = periodFinishAtCompleteDuration;
            }

            /// <summary>
            /// Unpacks the act from [this.word].
            /// </summary>
            public int Act => this.word & 8388607;
            /// <summary>
            /// Unpacks the event type from [this.word].
            /// </summary>
            public AtCompleteDurationEventType EventType => (AtCompleteDurationEventType)(this.word >> 23);
            /// <summary>
            /// Gets [this.halfStepAtCompleteDuration].
            /// </summary>
            public int HalfStepAtCompleteDuration => halfStepAtCompleteDuration;
            /// <summary>
            /// Gets [this.periodFinishAtCompleteDuration].
            /// </summary>
            public int PeriodFinishAtCompleteDuration => periodFinishAtCompleteDuration;
            /// <summary>
            /// Converts to the period-packed representation for the given period.
            /// </summary>
            public PeriodAtCompleteDurationEvents ToPeriodAtCompleteDurationEvents(int period) =>
                new PeriodAtCompleteDurationEvents(period, (AtCompleteDurationEventType)(this.word >> 23), halfStepAtCompleteDuration, periodFinishAtCompleteDuration);
            /// <summary>
            /// Largest activity index that can be packed.
            /// </summary>
            public static int MaxAct => 8388607;

            /// <summary>
            /// Sorting by word orders entries by flags before activity.
            /// </summary>
            public int CompareTo(ActivityAtCompleteDurationEvents obj)
            {
                var c = word.CompareTo(obj.word);
                if (c != 0) return c;
                c = halfStepAtCompleteDuration.CompareTo(obj.halfStepAtCompleteDuration);
                if (c != 0) return c;
                return periodFinishAtCompleteDuration.CompareTo(obj.periodFinishAtCompleteDuration);
            }

            public int CompareTo(object obj) => CompareTo((ActivityAtCompleteDurationEvents)obj);

            public int CompareTo(object obj, IComparer comp) => CompareTo((ActivityAtCompleteDurationEvents)obj);

            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = -1640531527 + (periodFinishAtCompleteDuration + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (halfStepAtCompleteDuration + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (word + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            public bool Equals(ActivityAtCompleteDurationEvents obj) =>
                word == obj.word && halfStepAtCompleteDuration == obj.halfStepAtCompleteDuration && periodFinishAtCompleteDuration == obj.periodFinishAtCompleteDuration;

            public bool Equals(object obj, IEqualityComparer comp) => obj is ActivityAtCompleteDurationEvents t && Equals(t);

            public override bool Equals(object obj) => obj is ActivityAtCompleteDurationEvents t && Equals(t);
        }

        /// <summary>
        /// Describes one column header of a revision table.
        /// </summary>
        public class TableHeader
        {
            /// <summary>
            /// Set directly within the assembly; Name and Width expose them read-only.
            /// </summary>
            internal double width;
            internal string name;

            public string Name => name;
            public double Width => width;
            /// <summary>
            /// createTableHeaders applies each optional setting below only when it is present.
            /// </summary>
            public FSharpValueOption<string> NumberFormat { get; set; }
            public FSharpValueOption<ExcelHorizontalAlignment> HorizontalAlignment { get; set; }
            /// <summary>
            /// Only presence matters here: createTableHeaders hides the column for any Some value.
            /// </summary>
            public FSharpValueOption<bool> Hidden { get; set; }
            public FSharpValueOption<int> Indent { get; set; }
        }

        /// <summary>
        /// Takes per-period lists of activity-packed events (each ordered by activity) and merges them into one
        /// period-ordered sequence per activity, for activities from [firstAct] up to [lastAct].
        /// </summary>
        public static List<AtCompleteDurationEventsSequence> computePeriodAtCompleteDurationEventsForActivityRange(TypedIndexArray<List<ActivityAtCompleteDurationEvents>> activityEventsByPeriod, int firstAct, int lastAct)
        {
            // Gets one element for each activity between firstAct and lastAct that has at least
            // one event.
            var activityEventsWithAbovePeriodBounds = new List<AtCompleteDurationEventsSequence>();
            // Scratch list reused for each activity: filled during one pass over the periods,
            // copied to an array, then cleared.
            var periodEvents = new List<PeriodAtCompleteDurationEvents>();

            // Periods are the indices of activityEventsByPeriod. They are walked in ascending
            // order, so each activity's entries come out ordered by period.
            int lastPeriod = activityEventsByPeriod.rawArrayUnsafe.Length - 1;
            int nextAct = int.MaxValue;

            // per period, the index of the next event still to be consumed
            var rowOffsets = new TypedIndexArray<int>(System.Array.ConvertAll(activityEventsByPeriod.rawArrayUnsafe, events => findFirstEventAtOrAfterAct(firstAct, events)));

            // initial pass - determine first act
            for (int period = 0; period <= lastPeriod; ++period)
            {
                // Seeds nextAct with the smallest activity found at the starting offset of any
                // period.
                var act = activityEventsByPeriod.rawArrayUnsafe[period][rowOffsets.rawArrayUnsafe[period]].Act;
                nextAct = nextAct < act ? nextAct : act;
            }

            // This is a k-way merge. Each pass collects every period's entry for the smallest
            // pending activity, then advances only those periods. The loop stops once the smallest
            // pending activity is past lastAct.
            while (nextAct <= lastAct)
            {
                // Example: period 0 holds activities [2, 5, ...] and period 1 holds [5, ...]. The
                // first pass takes activity 2 from period 0 only, and the next activity becomes 5.
                // The second pass takes activity 5 from both periods, giving entries for periods 0
                // and 1.
                var cachedAct = nextAct;
                nextAct = int.MaxValue;

                for (int period = 0; period <= lastPeriod; ++period)
                {
                    var events = activityEventsByPeriod.rawArrayUnsafe[period];
                    var offset = rowOffsets.rawArrayUnsafe[period];
                    var current = events[offset];
                    var act = current.Act;

                    // if [act] is the act being collected, store its event with [period]; otherwise it is a candidate for the next act
                    if (act == cachedAct)
                    {
                        periodEvents.Add(new PeriodAtCompleteDurationEvents(period, current.EventType, current.halfStepAtCompleteDuration, current.periodFinishAtCompleteDuration));
                        rowOffsets.rawArrayUnsafe[period] = offset + 1;
                        // The entry after the consumed one is read without a bounds check. So each
                        // period's list must continue past the last activity collected, for
                        // example with a trailing entry whose activity lies beyond lastAct.
                        var maybeNextAct = events[offset + 1].Act;
                        nextAct = nextAct < maybeNextAct ? nextAct : maybeNextAct;
                    }
                    else
                    {
                        // A period whose current activity is larger stays where it is and only
                        // offers that activity as a candidate for the next pass.
                        nextAct = nextAct < act ? nextAct : act;
                    }
                }

                // ToArray copies the entries, so clearing the scratch list afterwards leaves the
                // stored sequence intact.
                activityEventsWithAbovePeriodBounds.Add(new AtCompleteDurationEventsSequence(cachedAct, periodEvents.ToArray()));
                periodEvents.Clear();
            }

            return activityEventsWithAbovePeriodBounds;
        }

        /// <summary>
        /// Gets the label of the revision sheet that describes the given event, prefixed with its period.
        /// </summary>
        public static string getAtCompleteDurationLinkSheet(AtCompleteDurationEvent @event)
        {
            // Only single-flag values map to a sheet. InfoOnly, None or a combination of flags
            // gives an empty sheet name.
            var sheet =
                @event.eventType switch
                {
                    AtCompleteDurationEventType.ImpactfulProgressDelayOrRecovery => "Progress Impacts",
                    AtCompleteDurationEventType.NonImpactfulProgressDelayOrRecovery => "Progress Activities",
                    AtCompleteDurationEventType.ActCalendarRevision => "Activity Calendars",
                    AtCompleteDurationEventType.ActTypeRevision => "Activity Types",
                    AtCompleteDurationEventType.ActStartRevision => "Irreg. Actual Starts",
                    AtCompleteDurationEventType.ActFinishRevision => "Irreg. Actual Finishes",
                    AtCompleteDurationEventType.RemDurRevision => "Remaining Durations",
                    _ => ""
                };
            // Periods are zero-based, so period 2 with RemDurRevision gives "P3 - Remaining
            // Durations".
            return $"P{@event.period + 1} - {sheet}";
        }

        /// <summary>
        /// Computes the per-activity event sequences over all periods of the dataset.
        /// </summary>
        public static PrecomputedMetadata precomputeTableMetadata(Da.Arrows.Core.PartitionedDataset dataset, ReportData report, ScheduleCaching.ScheduleInputsOutputsCache inputsOutputsCache)
        {
            // The highest period id is read from the last diff, which takes the diffs to be
            // ordered by period.
            var diffs = dataset.customized.diffs;
            var lastPeriod = diffs.rawArrayUnsafe[diffs.rawArrayUnsafe.Length - 1].periodId;

            var eventsByPeriod = computeActivityAtCompleteDurationEventsForPeriodRange(dataset, report, inputsOutputsCache, 0, lastPeriod);

            // Has one slot per diff, filled by period key from the computed events, so the array
            // index is the period.
            var activityEventsByPeriod =
                new TypedIndexArray<List<ActivityAtCompleteDurationEvents>>(new List<ActivityAtCompleteDurationEvents>[dataset.customized.diffs.rawArrayUnsafe.Length]);
            foreach (var kvp in eventsByPeriod)
            {
                activityEventsByPeriod.rawArrayUnsafe[kvp.Key] = kvp.Value;
            }

            // The result has one slot per activity. Activities absent from the merge keep a null
            // sequence, which the queries treat as having no events.
            var activityCount = dataset.unified.schedule.network.numActivities;
            var activityAtCompleteDurationEvents =
                new TypedIndexArray<PeriodAtCompleteDurationEvents[]>(new PeriodAtCompleteDurationEvents[activityCount][]);

            // Merges all activities in one call, from 0 to the last activity index.
            foreach (var elem in computePeriodAtCompleteDurationEventsForActivityRange(activityEventsByPeriod, 0, activityCount - 1))
            {
                activityAtCompleteDurationEvents.rawArrayUnsafe[elem.act] = elem.sequence;
            }

            return new PrecomputedMetadata(activityAtCompleteDurationEvents);
        }

        /// <summary>
        /// Writes the headers of a table: group labels (row 3, merged over their columns) and column headers (row 4).
        /// Repeated column names are padded with spaces so that they stay distinct. Advances [col] past the written columns.
        /// </summary>
        public static void createTableHeaders(ExcelWorksheet ws, ref int col, int lastRow, Tuple<FSharpValueOption<string>, TableHeader[]>[] arr)
        {
            // Counts each header name already used across all groups, so that a repeated name can
            // be made distinct.
            var usedColumns = new Dictionary<string, int>();

            Color lightColumnsColor = Color.FromArgb(224, 224, 224), darkestColumnsColor = Color.FromArgb(238, 238, 238);

            // store start column for subsequent styling
            var startCol = col;

            // Each tuple is an optional group label plus the columns under it. Groups are laid out
            // side by side, and col advances by one per column.
            for (int i = 0; i < arr.Length; ++i)
            {
                var tup = arr[i];
                var columns = tup.Item2;
                var tableLabel = tup.Item1;

                if (tableLabel.IsSome)
                {
                    // The group label goes in row 3 and is merged across the group's columns. For
                    // example, a group starting at column 6 with 3 columns spans row 3, columns 6
                    // to 8.
                    ws.Cells[3, col].Value = tableLabel.Item;

                    // style the label spanning the group's columns
                    var revGroup =
                        ws.Cells[3, col, 3, col + columns.Length - 1];

                    revGroup.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    revGroup.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                    revGroup.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    revGroup.Style.Fill.BackgroundColor.SetColor(lightColumnsColor);
                    revGroup.Style.Border.Left.Style = ExcelBorderStyle.Medium;
                    revGroup.Style.Border.Left.Color.SetColor(Color.White);
                    revGroup.Style.Border.Top.Style = ExcelBorderStyle.Medium;
                    revGroup.Style.Border.Top.Color.SetColor(Color.White);
                    revGroup.Style.Border.Right.Style = ExcelBorderStyle.Medium;
                    revGroup.Style.Border.Right.Color.SetColor(Color.White);
                    revGroup.Style.Border.Bottom.Style = ExcelBorderStyle.Medium;
                    revGroup.Style.Border.Bottom.Color.SetColor(Color.White);
                    revGroup.Merge = true;
                }

                for (int j = 0; j < columns.Length; j++)
                {
                    var revHeader = columns[j];
                    string name;
                    // A repeated name gets one trailing space per earlier use: the first "Days" is
                    // written as it is, the second as "Days " and the third as "Days  ".
                    if (usedColumns.TryGetValue(revHeader.Name, out var ct))
                    {
                        usedColumns[revHeader.Name] = ct + 1;
                        name = revHeader.Name + new string(' ', ct);
                    }
                    else
                    {
                        usedColumns.Add(revHeader.Name, 1);
                        name = revHeader.Name;
                    }
                    var headerCol = col++;
                    // Column headers sit in row 4; data rows start at row 5.
                    ws.SetValue(4, headerCol, name);

                    var revCol = ws.Column(headerCol);
                    revCol.Width = revHeader.Width;
                    if (revHeader.HorizontalAlignment.IsSome) { revCol.Style.HorizontalAlignment = revHeader.HorizontalAlignment.Item; }
                    if (revHeader.Hidden.IsSome) { revCol.Hidden = true; }
                    // The number format covers only the data rows, 5 to lastRow, of this column.
                    if (revHeader.NumberFormat.IsSome) { ws.Cells[5, headerCol, lastRow, headerCol].Style.Numberformat.Format = revHeader.NumberFormat.Item; }
                    if (revHeader.Indent.IsSome) { revCol.Style.Indent = revHeader.Indent.Item; }
                }
            }

            // style the column header row
            var dark =
                        ws.Cells[4, startCol, 4, col - 1];

            // After all columns are placed, row 4 gets one uniform style from the first written
            // column to the last (col - 1).
            dark.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            dark.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            dark.Style.Fill.PatternType = ExcelFillStyle.Solid;
            dark.Style.Fill.BackgroundColor.SetColor(darkestColumnsColor);
            dark.Style.Font.Color.SetColor(Color.Black);
            dark.Style.Border.Left.Style = ExcelBorderStyle.Medium;
            dark.Style.Border.Left.Color.SetColor(Color.White);
            dark.Style.Border.Top.Style = ExcelBorderStyle.Medium;
            dark.Style.Border.Top.Color.SetColor(Color.White);
            dark.Style.Border.Right.Style = ExcelBorderStyle.Medium;
            dark.Style.Border.Right.Color.SetColor(Color.White);
            dark.Style.Border.Bottom.Style = ExcelBorderStyle.Medium;
            dark.Style.Border.Bottom.Color.SetColor(Color.White);
        }

        /// <summary>
        /// Obtains the total float (the smaller of start and finish float) of the given activity in work days,
        /// or an empty string when it has none.
        /// </summary>
        public static object getTotalFloatWorkDays(TimeConversionFactors conv, TypedIndexArray<int> startFloats, TypedIndexArray<int> finishFloats, int actId)
        {
            // Float is the smaller of start float and finish float, in minutes.
            var x = startFloats.rawArrayUnsafe[actId];
            var y = finishFloats.rawArrayUnsafe[actId];
            var startFloat = x < y ? x : y;
            // int.MaxValue means the activity has no float and yields an empty string. The cast to
            // object lets both branches share a type, so the cell gets either text or a number of
            // days.
            return (startFloat == int.MaxValue) ? "" : (object)Helpers.minutesToWorkDays(conv, startFloat);
        }

        /// <summary>
        /// Index of the first event in [periodEvents] whose activity is at or after [firstAct].
        /// </summary>
        internal static int findFirstEventAtOrAfterAct(int firstAct, List<ActivityAtCompleteDurationEvents> periodEvents) =>
            DataProcessing.IndexOfFirstTrue(CollectionsMarshal.AsSpan(periodEvents), new Predicate<ActivityAtCompleteDurationEvents>(events => events.Act >= firstAct));

        /// <summary>
        /// Adds the description box shown below a table, listing its columns, and a "[back to top]" link beneath it.
        /// </summary>
        internal static void addTableDescription<TName>(ExcelWorksheet ws, int width, int height, TName tableName, int rowAfterTable, int firstCol, int lastCol, (string, string, string)[] columnNamesWithDescription)
        {
            var tableDescription = ws.Drawings.AddShape($"{tableName}-legend", eShapeStyle.Rect);
            tableDescription.Border.Fill.Style = eFillStyle.NoFill; // no border
            tableDescription.Fill.Style = eFillStyle.SolidFill;
            tableDescription.Fill.Color = Color.FromArgb(241, 241, 231); // pale yellow
            ReportUtils.setBodyPr(ws, tableDescription, "square", 15, 20);

            // The bold heading run is added first. Later runs are added in column order and
            // collected by role, so that their colors can be set after all the text is in place.
            var tbh = tableDescription.RichText.Add("Table Description\n\n");
            var members = new List<ExcelParagraph>();
            var names = new List<ExcelParagraph>();
            var descriptions = new List<ExcelParagraph>();

            for (int i = 0; i < columnNamesWithDescription.Length; i++)
            {
                var (name, title, description) = columnNamesWithDescription[i];
                // An empty name adds no "name: " run.
                if (!(name != null && name.Length == 0)) members.Add(tableDescription.RichText.Add(name + ": "));
                if (!(title != null && title.Length == 0)) names.Add(tableDescription.RichText.Add(title));
                // With an empty title, the description stands alone; otherwise it follows " - ".
                // Every entry except the last ends with a blank line. Example: ("Col A", "Prev",
                // "change") as a middle entry renders as "Col A: Prev - change" followed by two
                // line breaks.
                if (title != null && title.Length == 0)
                { if (i == columnNamesWithDescription.Length - 1) descriptions.Add(tableDescription.RichText.Add(description)); else descriptions.Add(tableDescription.RichText.Add(description + "\n\n")); }
                else
                { if (i == columnNamesWithDescription.Length - 1) descriptions.Add(tableDescription.RichText.Add(" - " + description)); else descriptions.Add(tableDescription.RichText.Add(" - " + description + "\n\n")); }
            }

            tbh.Bold = true;
            tbh.Color = Color.FromArgb(84, 130, 53);
            foreach (var prop in members) { prop.Color = Color.FromArgb(84, 130, 53); }
            foreach (var prop in names) { prop.Bold = true; prop.Color = Color.FromArgb(84, 130, 53); }
            foreach (var prop in descriptions) { prop.Color = Color.FromArgb(0, 0, 0); }
            // SetPosition takes a zero-based row and column, so the box starts three rows below
            // rowAfterTable, in column firstCol.
            tableDescription.SetSize(width, height);
            tableDescription.SetPosition(rowAfterTable + 2, 0, firstCol - 1, 0);

            // cell beneath the description linking back to the top of the table
            var backToTop = rowAfterTable + 2 + (int)Math.Ceiling(height / 20d) + 1;
            var vbt =
                        ws.Cells[backToTop, firstCol, backToTop, lastCol];

            vbt.Style.Font.Size = 10;
            vbt.Style.Font.UnderLine = true;
            vbt.Style.Font.Color.SetColor(Color.FromArgb(68, 68, 68));
            // The link points at row 5, the first data row, across the table's columns.
            vbt.Hyperlink = new ExcelHyperLink($"{colNumberToLabel(firstCol)}5:{colNumberToLabel(lastCol)}5", "[back to top]");
            vbt.Merge = true;
        }

        /// <summary>
        /// Writes the title above a table, linked to the table's description, with the number of revisions.
        /// </summary>
        internal static void addTableTitle(PeriodData period, ExcelWorksheet ws, string title, int numRevs, int firstCol, int lastCol, int rowAfterTable, int legendHeight)
        {
            // Row 2, merged across the table's columns, holds the title, the revision count and a
            // "[Description]" marker.
            var sectionTitle = $"Period {period.periodNumber} | {title}";
            var sec =
                        ws.Cells[2, firstCol, 2, lastCol];

            sec.Style.Font.Size = 14;

            // The hyperlink covers the column labeled from firstCol - 1, from rowAfterTable + 3
            // down past the description box, and at least to rowAfterTable + 5. Example:
            // legendHeight 100 gives max(r + 5, r + 9) = r + 9.
            sec.Hyperlink = new ExcelHyperLink($"{colNumberToLabel(firstCol - 1)}{rowAfterTable + 3}:{colNumberToLabel(firstCol - 1)}{Math.Max(rowAfterTable + 5, rowAfterTable + 4 + (int)Math.Ceiling(legendHeight / 20d))}", sectionTitle);
            // "#,###" adds thousands separators, so 1234 is shown as " (1,234) ".
            var s1 = sec.RichText.Add(" (" + numRevs.ToString("#,###") + ") ");
            s1 = sec.RichText.Add("[");
            var s2 = sec.RichText.Add("Description");
            var s3 = sec.RichText.Add("]");

            s1.Color = Color.FromArgb(85, 85, 85);
            s2.Color = Color.FromArgb(85, 85, 85);
            s2.UnderLine = true;
            s3.Color = Color.FromArgb(85, 85, 85);
            sec.Merge = true;
        }

        /// <summary>
        /// Writes the at complete duration cells of an activity row (previous change, current value, next change, last change),
        /// each change linked to the revision sheet that explains it. Returns the column after the written cells.
        /// </summary>
        internal static int addAtCompleteDurationCells(bool isUsingMacros, WorkbookPaths workbookPaths, ReportData reportData, PrecomputedMetadata metadata, PeriodData period, ScheduleCaching.CachedScheduleInputsAndOutputs inputsOutputsPeriodStart, ExcelWorksheet ws, int row, int col, TimeConversionFactors afterConv, AtCompleteDurationEventType eventType, int actId)
        {
            // The cells form a fixed block of seven columns: the previous change and its sheet
            // label, the current value, the next change and its label, and the last change and its
            // label. Missing parts are skipped so that later columns stay aligned.
            var ctr = col;

            // Looks the event up by the period's diffId, which is compared against the packed
            // period of each sequence entry.
            var adj = ActivityAtCompleteDurationEventSequence.getAdjacentEvents(period.diffId, eventType, actId, inputsOutputsPeriodStart, metadata);
            if (adj.IsSome)
            {
                var aj = adj.Item;
                // All values are in minutes, and dividing by HoursPerDay * 60 gives days. Example:
                // at 8 hours per day, a current value of 2400 minutes is 5 days.
                var candDurPeriodFinish = aj.currAtCompleteDuration;

                // previous
                if (aj.prev.eventType != AtCompleteDurationEventType.None)
                {
                    var cell = ws.Cells[row, ctr++];
                    // The previous change is the current value minus the previous value. Example:
                    // current 2400 and previous 1920 give 480 minutes, which is 1.0 day at 8 hours
                    // per day.
                    var prev = candDurPeriodFinish - aj.prev.atCompleteDuration;
                    var conv = prev / (afterConv.HoursPerDay * 60d);

                    var link = getAtCompleteDurationLinkSheet(aj.prev);
                    // without macros, hyperlinks are exported as HYPERLINK formulas instead
                    if (aj.prev.eventType == AtCompleteDurationEventType.InfoOnly)
                    {
                        // The InfoOnly baseline has no revision sheet, so only the value is
                        // written and the label column stays empty.
                        cell.Value = conv;
                        ctr++;
                    }
                    else if (isUsingMacros)
                    {
                        // With macros, the cell gets a hyperlink to its own address (ctr - 1 after
                        // the increment), and the sheet label is written in the next column.
                        cell.Hyperlink = new ExcelHyperLink($"{colNumberToLabel(ctr - 1)}{row}", "");
                        cell.Value = conv;
                        ws.SetValue(row, ctr++, link);
                        cell.Style.Font.UnderLine = true;
                    }
                    else
                    {
                        // The formula opens cell A1 of the label's sheet in the workbook of the
                        // event's period, by relative path. Invariant culture keeps a dot as the
                        // decimal separator inside the formula, and the label column is left
                        // empty.
                        cell.Formula = $"HYPERLINK(\"[{workbookPaths.GetPeriodPath(WorkbookPathType.Relative, reportData.periods.rawArrayUnsafe[aj.prev.period])}]'{link}'!A1\",{conv.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
                        cell.Style.Font.UnderLine = true;
                        ctr++;
                    }
                }
                else { ctr += 2; }

                // The current value in days is written whenever the event exists.
                ws.SetValue(row, ctr++, candDurPeriodFinish / (afterConv.HoursPerDay * 60d));

                // next
                if (aj.next.eventType != AtCompleteDurationEventType.None)
                {
                    var cell = ws.Cells[row, ctr++];
                    // The next change is the next value minus the current one, so a later increase
                    // shows as positive.
                    var next = aj.next.atCompleteDuration - candDurPeriodFinish;
                    var conv = next / (afterConv.HoursPerDay * 60d);

                    var link = getAtCompleteDurationLinkSheet(aj.next);
                    if (isUsingMacros)
                    {
                        cell.Hyperlink = new ExcelHyperLink($"{colNumberToLabel(ctr - 1)}{row}", "");
                        cell.Value = conv;
                        ws.SetValue(row, ctr++, link);
                    }
                    else
                    {
                        cell.Formula = $"HYPERLINK(\"[{workbookPaths.GetPeriodPath(WorkbookPathType.Relative, reportData.periods.rawArrayUnsafe[aj.next.period])}]'{link}'!A1\",{conv.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
                        ctr++;
                    }
                    cell.Style.Font.UnderLine = true;
                }
                else { ctr += 2; }

                // end
                var lastEvent = ActivityAtCompleteDurationEventSequence.getLastEventAfter(period.diffId, eventType, actId, metadata);
                // lastEvent is Empty when the reported event is itself the activity's last, and
                // then both of its columns are skipped.
                if (lastEvent.eventType != AtCompleteDurationEventType.None)
                {
                    var cell = ws.Cells[row, ctr++];
                    // This shows the total change from the current value to the activity's final
                    // recorded value.
                    var last = lastEvent.atCompleteDuration - candDurPeriodFinish;
                    var conv = last / (afterConv.HoursPerDay * 60d);

                    var link = getAtCompleteDurationLinkSheet(lastEvent);
                    if (isUsingMacros)
                    {
                        cell.Hyperlink = new ExcelHyperLink($"{colNumberToLabel(ctr - 1)}{row}", "");
                        cell.Value = conv;
                        ws.SetValue(row, ctr++, link);
                    }
                    else
                    {
                        cell.Formula = $"HYPERLINK(\"[{workbookPaths.GetPeriodPath(WorkbookPathType.Relative, reportData.periods.rawArrayUnsafe[lastEvent.period])}]'{link}'!A1\",{conv.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
                        ctr++;
                    }
                    cell.Style.Font.UnderLine = true;
                }
                else { ctr += 2; }
            }
            else { ctr += 7; }
            // Every path adds exactly seven columns (2 + 1 + 2 + 2, or 7 when there is no event),
            // so the returned column is col + 7.
            return ctr;
        }

        /// <summary>
        /// Writes an activity row using the schedule after the revision.
        /// </summary>
        internal static void addActivityRowAfter<TBatch>(TypedIndexArray<string> actCodes, TypedIndexArray<string> actNames, TypedIndexArray<int> actNamesAfter, TypedIndexArray<Types.UnifiedCalendarVersion> calVersionsAfter, TypedIndexArray<int> actCalAfter, TextMeasurer textMeasurer, ExcelWorksheet ws, TypedIndexArray<ActivityInputs> activities, TypedIndexArray<int> startFloats, TypedIndexArray<int> finishFloats, TypedIndexArray<WeakCriticality> weakCriticality, FSharpRef<int> row, FSharpRef<int> col, FSharpRef<int> maxIdLength, FSharpRef<int> maxNameLength, TBatch batchNum, int actId)
        {
            // Columns start at 3. The shared counters are FSharpRef cells, so the caller sees the
            // advanced row and column.
            col.contents = 3;

            ws.SetValue(row.contents, col.contents++, "Act");
            ws.SetValue(row.contents, col.contents++, batchNum);
            var actCode = actCodes.rawArrayUnsafe[actId];
            // Tracks the widest code so far, in pixels measured with the report font, and passes
            // it back through the ref for sizing the column.
            maxIdLength.contents = Math.Max(maxIdLength.contents, TextRenderer.MeasureText(actCode, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, actCode);
            // Names are reached through an index per activity: actNamesAfter maps the activity to
            // its entry in actNames.
            var aAfterIndex = actNamesAfter.rawArrayUnsafe[actId];
            var actName = actNames.rawArrayUnsafe[aAfterIndex];
            maxNameLength.contents = Math.Max(maxNameLength.contents, TextRenderer.MeasureText(actName, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, actName);
            var act = activities.rawArrayUnsafe[actId];
            // A finished activity gets an empty float cell. Otherwise the float is the smaller of
            // start and finish float, converted to days with the hours per day of the activity's
            // calendar after the revision, or left empty when it is int.MaxValue. Example: 960
            // minutes at 8 hours per day gives 2 days.
            if (act.actualFinishR < int.MaxValue) { col.contents += 1; }
            else
            {
                var conv = calVersionsAfter.rawArrayUnsafe[actCalAfter.rawArrayUnsafe[actId]].ConvFactor;
                var floatCol = col.contents++;
                var v = startFloats.rawArrayUnsafe[actId];
                var v2 = finishFloats.rawArrayUnsafe[actId];
                var minStart = v < v2 ? v : v2;
                ws.SetValue(row.contents, floatCol, minStart == int.MaxValue ? "" : (object)(minStart / (conv.HoursPerDay * 60d)));
            }
            // Skips four columns that this row type leaves empty.
            col.contents = col.contents + 4;

            // Bits 4 and 8 of weakCriticality are the start and finish criticality bits read by
            // getRowLinkStyleAfter. Either bit puts a tick in the critical column.
            if ((weakCriticality.rawArrayUnsafe[actId].data & 12) != 0) { ws.SetValue(row.contents, col.contents++, "✓"); }
            else { col.contents = col.contents + 1; }

            // Every row written here gets a fixed height and centered text, then row moves to the
            // next line.
            ws.Row(row.contents).Height = 18;
            ws.Row(row.contents).Style.VerticalAlignment = ExcelVerticalAlignment.Center;

            row.contents = row.contents + 1;
        }

        /// <summary>
        /// Link style of a relationship in a row written by [addRelationshipRowAfter].
        /// </summary>
        internal static LinkStyle getRowLinkStyleAfter(TypedIndexArray<ActivityInputs> activities, TypedIndexArray<WeakCriticality> weakCriticality, RelationshipType relType, int predActId, int succActId)
        {
            // The successor counts as critical if either its start bit or its finish bit is set.
            var isSuccCritical = (weakCriticality.rawArrayUnsafe[succActId].data & 12) != 0;
            // The low three bits of the predecessor's predsOffset_activityType give its type. For
            // type 1, links leaving its finish are read as leaving its start (FS to SS, FF to SF).
            // For type 2, links leaving its start are read as leaving its finish (SS to FS, SF to
            // FF).
            var type =
                (activities.rawArrayUnsafe[predActId].predsOffset_activityType & 7) switch
                {
                    1 =>
                        relType switch
                        {
                            RelationshipType.FinishToStart => RelationshipType.StartToStart,
                            RelationshipType.FinishToFinish => RelationshipType.StartToFinish,
                            _ => relType
                        },
                    2 =>
                        relType switch
                        {
                            RelationshipType.StartToStart => RelationshipType.FinishToStart,
                            RelationshipType.StartToFinish => RelationshipType.FinishToFinish,
                            _ => relType
                        },
                    _ => relType
                };
            var wcPred = weakCriticality.rawArrayUnsafe[predActId];
            var isPredStartCritical = (wcPred.data & 4) == 4;
            var isPredFinishCritical = (wcPred.data & 8) == 8;
            // The link is Bold when the predecessor end that the remapped type leaves from is
            // critical and the successor is critical; every other case is NormalGray. Example: a
            // type 1 predecessor with an FS link becomes SS, so Bold needs its start bit 4.
            switch (type)
            {
                case RelationshipType.FinishToStart:
                    { if (isPredFinishCritical && isSuccCritical) { return LinkStyle.Bold; } break; }
                case RelationshipType.StartToStart:
                    { if (isPredStartCritical && isSuccCritical) { return LinkStyle.Bold; } break; }
                case RelationshipType.FinishToFinish:
                    { if (isPredFinishCritical && isSuccCritical) { return LinkStyle.Bold; } break; }
                case RelationshipType.StartToFinish:
                    { if (isPredStartCritical && isSuccCritical) { return LinkStyle.Bold; } break; }
                default: break;
            }
            return LinkStyle.NormalGray;
        }

        /// <summary>
        /// Writes a relationship row using the schedule after the revision.
        /// </summary>
        internal static void addRelationshipRowAfter<TBatch>(TypedIndexArray<string> actCodes, TypedIndexArray<string> actNames, TypedIndexArray<int> actNamesAfter, TypedIndexArray<Types.UnifiedCalendarVersion> calVersionsAfter, TypedIndexArray<int> actCalAfter, TextMeasurer textMeasurer, ExcelWorksheet ws, TypedIndexArray<ActivityInputs> activities, TypedIndexArray<int> startFloats, TypedIndexArray<int> finishFloats, TypedIndexArray<bool> relDrivingDateIsActive, TypedIndexArray<bool> relIsDriving, TypedIndexArray<WeakCriticality> weakCriticality, TypedIndexArray<Types.UnifiedRel> rels, FSharpRef<int> row, FSharpRef<int> col, FSharpRef<int> maxIdLength, FSharpRef<int> maxNameLength, FSharpRef<int> maxSuccIdLength, FSharpRef<int> maxSuccNameLength, TBatch batchNum, int relId)
        {
            // Same column pattern as the activity row, for both ends of the link: predecessor
            // code, name and float, then the type abbreviation, then successor code, name and
            // float, then a tick column.
            var rel = rels.rawArrayUnsafe[relId];

            col.contents = 3;

            ws.SetValue(row.contents, col.contents++, "Rel");
            ws.SetValue(row.contents, col.contents++, batchNum);

            var actCode = actCodes.rawArrayUnsafe[rel.PredecessorId];
            maxIdLength.contents = Math.Max(maxIdLength.contents, TextRenderer.MeasureText(actCode, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, actCode);

            var actName = actNames.rawArrayUnsafe[actNamesAfter.rawArrayUnsafe[rel.PredecessorId]];
            maxNameLength.contents = Math.Max(maxNameLength.contents, TextRenderer.MeasureText(actName, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, actName);

            // Predecessor float in days, using its calendar after the revision. The cell is empty
            // when the predecessor is finished or has no float.
            if (activities.rawArrayUnsafe[rel.PredecessorId].actualFinishR < int.MaxValue) { col.contents = col.contents + 1; }
            else
            {
                var conv = calVersionsAfter.rawArrayUnsafe[actCalAfter.rawArrayUnsafe[rel.PredecessorId]].ConvFactor;
                var floatCol = col.contents++;
                var v = startFloats.rawArrayUnsafe[rel.PredecessorId];
                var v2 = finishFloats.rawArrayUnsafe[rel.PredecessorId];
                var minStart = v < v2 ? v : v2;
                ws.SetValue(row.contents, floatCol, minStart == int.MaxValue ? "" : (object)(minStart / (conv.HoursPerDay * 60d)));
            }

            ws.SetValue(row.contents, col.contents++, Helpers.printRelTypeAbbrev(rel.RelationshipType_));

            var sucCode = actCodes.rawArrayUnsafe[rel.SuccessorId];
            // Successor widths are tracked in their own refs, since the successor fills separate
            // columns.
            maxSuccIdLength.contents = Math.Max(maxSuccIdLength.contents, TextRenderer.MeasureText(sucCode, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, sucCode);

            var sucName = actNames.rawArrayUnsafe[actNamesAfter.rawArrayUnsafe[rel.SuccessorId]];
            maxSuccNameLength.contents = Math.Max(maxSuccNameLength.contents, TextRenderer.MeasureText(sucName, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, sucName);

            if (activities.rawArrayUnsafe[rel.SuccessorId].actualFinishR < int.MaxValue) { col.contents = col.contents + 1; }
            else
            {
                var conv = calVersionsAfter.rawArrayUnsafe[actCalAfter.rawArrayUnsafe[rel.SuccessorId]].ConvFactor;
                var floatCol = col.contents++;
                var v = startFloats.rawArrayUnsafe[rel.SuccessorId];
                var v2 = finishFloats.rawArrayUnsafe[rel.SuccessorId];
                var minStart = v < v2 ? v : v2;
                ws.SetValue(row.contents, floatCol, minStart == int.MaxValue ? "" : (object)(minStart / (conv.HoursPerDay * 60d)));
            }

            // An inactive driving date gives NotDriving; active but not driving gives BoldDashed;
            // only driving links get the computed style. Only Bold puts a tick in the last column.
            var relType = relDrivingDateIsActive.rawArrayUnsafe[relId]
                ? (relIsDriving.rawArrayUnsafe[relId] ? getRowLinkStyleAfter(activities, weakCriticality, rel.RelationshipType_, rel.PredecessorId, rel.SuccessorId) : LinkStyle.BoldDashed)
                : LinkStyle.NotDriving;
            if (relType == LinkStyle.Bold) { ws.SetValue(row.contents, col.contents++, "✓"); }
            else { col.contents = col.contents + 1; }

            ws.Row(row.contents).Height = 18;
            ws.Row(row.contents).Style.VerticalAlignment = ExcelVerticalAlignment.Center;

            row.contents = row.contents + 1;
        }

        /// <summary>
        /// Writes an activity row using the calendars before the revision.
        /// </summary>
        internal static void addActivityRowBefore<TBatch>(TypedIndexArray<string> actCodes, TypedIndexArray<string> actNames, TypedIndexArray<int> actNamesAfter, TypedIndexArray<Types.UnifiedCalendarVersion> calVersionsBefore, TypedIndexArray<int> actCalBefore, TextMeasurer textMeasurer, ExcelWorksheet ws, TypedIndexArray<ActivityInputs> activities, TypedIndexArray<int> startFloats, TypedIndexArray<int> finishFloats, TypedIndexArray<WeakCriticality> weakCriticality, FSharpRef<int> row, FSharpRef<int> col, FSharpRef<int> maxIdLength, FSharpRef<int> maxNameLength, TBatch batchNum, int actId)
        {
            // Same layout as addActivityRowAfter. Names still come through actNamesAfter; only the
            // float conversion uses the calendar version before the revision, through
            // actCalBefore.
            col.contents = 3;

            ws.SetValue(row.contents, col.contents++, "Act");
            ws.SetValue(row.contents, col.contents++, batchNum);
            var actCode = actCodes.rawArrayUnsafe[actId];
            maxIdLength.contents = Math.Max(maxIdLength.contents, TextRenderer.MeasureText(actCode, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, actCode);
            var aAfterIndex = actNamesAfter.rawArrayUnsafe[actId];
            var actName = actNames.rawArrayUnsafe[aAfterIndex];
            maxNameLength.contents = Math.Max(maxNameLength.contents, TextRenderer.MeasureText(actName, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, actName);
            var act = activities.rawArrayUnsafe[actId];
            if (act.actualFinishR < int.MaxValue) { col.contents += 1; }
            else
            {
                // Example: a float of 1200 minutes with 10 hours per day in the earlier calendar
                // version gives 2 days.
                var conv = calVersionsBefore.rawArrayUnsafe[actCalBefore.rawArrayUnsafe[actId]].ConvFactor;
                var floatCol = col.contents++;
                var v = startFloats.rawArrayUnsafe[actId];
                var v2 = finishFloats.rawArrayUnsafe[actId];
                var minStart = v < v2 ? v : v2;
                ws.SetValue(row.contents, floatCol, minStart == int.MaxValue ? "" : (object)(minStart / (conv.HoursPerDay * 60d)));
            }
            col.contents = col.contents + 4;

            if ((weakCriticality.rawArrayUnsafe[actId].data & 12) != 0) { ws.SetValue(row.contents, col.contents++, "✓"); }
            else { col.contents = col.contents + 1; }

            ws.Row(row.contents).Height = 18;
            ws.Row(row.contents).Style.VerticalAlignment = ExcelVerticalAlignment.Center;

            row.contents = row.contents + 1;
        }

        /// <summary>
        /// Link style of a relationship in a row written by [addRelationshipRowBefore].
        /// </summary>
        internal static LinkStyle getRowLinkStyleBefore(TypedIndexArray<ActivityInputs> activities, TypedIndexArray<WeakCriticality> weakCriticality, RelationshipType relType, int predActId, int succActId)
        {
            // Same rule as getRowLinkStyleAfter, applied to whichever arrays the caller passes.
            var isSuccCritical = (weakCriticality.rawArrayUnsafe[succActId].data & 12) != 0;
            var type =
                (activities.rawArrayUnsafe[predActId].predsOffset_activityType & 7) switch
                {
                    1 =>
                        relType switch
                        {
                            RelationshipType.FinishToStart => RelationshipType.StartToStart,
                            RelationshipType.FinishToFinish => RelationshipType.StartToFinish,
                            _ => relType
                        },
                    2 =>
                        relType switch
                        {
                            RelationshipType.StartToStart => RelationshipType.FinishToStart,
                            RelationshipType.StartToFinish => RelationshipType.FinishToFinish,
                            _ => relType
                        },
                    _ => relType
                };
            var wcPred = weakCriticality.rawArrayUnsafe[predActId];
            var isPredStartCritical = (wcPred.data & 4) == 4;
            var isPredFinishCritical = (wcPred.data & 8) == 8;
            switch (type)
            {
                case RelationshipType.FinishToStart:
                    { if (isPredFinishCritical && isSuccCritical) { return LinkStyle.Bold; } break; }
                case RelationshipType.StartToStart:
                    { if (isPredStartCritical && isSuccCritical) { return LinkStyle.Bold; } break; }
                case RelationshipType.FinishToFinish:
                    { if (isPredFinishCritical && isSuccCritical) { return LinkStyle.Bold; } break; }
                case RelationshipType.StartToFinish:
                    { if (isPredStartCritical && isSuccCritical) { return LinkStyle.Bold; } break; }
                default: break;
            }
            return LinkStyle.NormalGray;
        }

        /// <summary>
        /// Writes a relationship row using the calendars before the revision.
        /// </summary>
        internal static void addRelationshipRowBefore<TBatch>(TypedIndexArray<string> actCodes, TypedIndexArray<string> actNames, TypedIndexArray<int> actNamesAfter, TypedIndexArray<Types.UnifiedCalendarVersion> calVersionsBefore, TypedIndexArray<int> actCalBefore, TextMeasurer textMeasurer, ExcelWorksheet ws, TypedIndexArray<ActivityInputs> activities, TypedIndexArray<int> startFloats, TypedIndexArray<int> finishFloats, TypedIndexArray<bool> relDrivingDateIsActive, TypedIndexArray<bool> relIsDriving, TypedIndexArray<WeakCriticality> weakCriticality, TypedIndexArray<Types.UnifiedRel> rels, FSharpRef<int> row, FSharpRef<int> col, FSharpRef<int> maxIdLength, FSharpRef<int> maxNameLength, FSharpRef<int> maxSuccIdLength, FSharpRef<int> maxSuccNameLength, TBatch batchNum, int relId)
        {
            // Same layout as addRelationshipRowAfter. Floats use the calendar versions before the
            // revision, while names use actNamesAfter.
            var rel = rels.rawArrayUnsafe[relId];

            col.contents = 3;

            ws.SetValue(row.contents, col.contents++, "Rel");
            ws.SetValue(row.contents, col.contents++, batchNum);

            var actCode = actCodes.rawArrayUnsafe[rel.PredecessorId];
            maxIdLength.contents = Math.Max(maxIdLength.contents, TextRenderer.MeasureText(actCode, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, actCode);

            var actName = actNames.rawArrayUnsafe[actNamesAfter.rawArrayUnsafe[rel.PredecessorId]];
            maxNameLength.contents = Math.Max(maxNameLength.contents, TextRenderer.MeasureText(actName, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, actName);

            if (activities.rawArrayUnsafe[rel.PredecessorId].actualFinishR < int.MaxValue) { col.contents = col.contents + 1; }
            else
            {
                var conv = calVersionsBefore.rawArrayUnsafe[actCalBefore.rawArrayUnsafe[rel.PredecessorId]].ConvFactor;
                var floatCol = col.contents++;
                var v = startFloats.rawArrayUnsafe[rel.PredecessorId];
                var v2 = finishFloats.rawArrayUnsafe[rel.PredecessorId];
                var minStart = v < v2 ? v : v2;
                ws.SetValue(row.contents, floatCol, minStart == int.MaxValue ? "" : (object)(minStart / (conv.HoursPerDay * 60d)));
            }

            ws.SetValue(row.contents, col.contents++, Helpers.printRelTypeAbbrev(rel.RelationshipType_));

            var sucCode = actCodes.rawArrayUnsafe[rel.SuccessorId];
            maxSuccIdLength.contents = Math.Max(maxSuccIdLength.contents, TextRenderer.MeasureText(sucCode, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, sucCode);

            var sucName = actNames.rawArrayUnsafe[actNamesAfter.rawArrayUnsafe[rel.SuccessorId]];
            maxSuccNameLength.contents = Math.Max(maxSuccNameLength.contents, TextRenderer.MeasureText(sucName, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, sucName);

            if (activities.rawArrayUnsafe[rel.SuccessorId].actualFinishR < int.MaxValue) { col.contents = col.contents + 1; }
            else
            {
                var conv = calVersionsBefore.rawArrayUnsafe[actCalBefore.rawArrayUnsafe[rel.SuccessorId]].ConvFactor;
                var floatCol = col.contents++;
                var v = startFloats.rawArrayUnsafe[rel.SuccessorId];
                var v2 = finishFloats.rawArrayUnsafe[rel.SuccessorId];
                var minStart = v < v2 ? v : v2;
                ws.SetValue(row.contents, floatCol, minStart == int.MaxValue ? "" : (object)(minStart / (conv.HoursPerDay * 60d)));
            }

            // The style is chosen as in addRelationshipRowAfter, with getRowLinkStyleBefore for
            // driving links.
            var relType = relDrivingDateIsActive.rawArrayUnsafe[relId]
                ? (relIsDriving.rawArrayUnsafe[relId] ? getRowLinkStyleBefore(activities, weakCriticality, rel.RelationshipType_, rel.PredecessorId, rel.SuccessorId) : LinkStyle.BoldDashed)
                : LinkStyle.NotDriving;
            if (relType == LinkStyle.Bold) { ws.SetValue(row.contents, col.contents++, "✓"); }
            else { col.contents = col.contents + 1; }

            ws.Row(row.contents).Height = 18;
            ws.Row(row.contents).Style.VerticalAlignment = ExcelVerticalAlignment.Center;

            row.contents = row.contents + 1;
        }

        /// <summary>
        /// Writes a calendar row for a weekday whose work hours changed.
        /// </summary>
        internal static void addWorkweekRow(TextMeasurer textMeasurer, ExcelWorksheet ws, TypedIndexArray<Types.UnifiedCalendarVersion> calendarVersionsAfter, StringBuilder shiftsBuf, TimeOnly zeroTime, FSharpRef<int> row, FSharpRef<int> col, FSharpRef<int> maxNameLength, FSharpRef<int> maxShiftsBeforeLength, FSharpRef<int> maxShiftsAfterLength, DayOfWeek dayOfWeek, WorkShift[] beforeShifts, WorkShift[] afterShifts, int calId)
        {
            // Calendar rows use seven columns from column 3: calendar name, change kind, weekday,
            // hours before, shifts before, hours after, shifts after.
            col.contents = 3;

            var actCalName = calendarVersionsAfter.rawArrayUnsafe[calId].Name;

            maxNameLength.contents = Math.Max(maxNameLength.contents, TextRenderer.MeasureText(actCalName, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, actCalName);

            ws.SetValue(row.contents, col.contents++, "Workweek Hours Changed");

            var dayOfWeekToString = dayOfWeek.ToString();
            ws.SetValue(row.contents, col.contents++, dayOfWeekToString);

            var beforeHoursCol = col.contents++;
            var hoursSum = 0.0;
            for (var i = 0; i < beforeShifts.Length; i++)
            {
                var x = beforeShifts[i];
                // Daily hours are the sum of the shift lengths. Example: shifts from 480 to 720
                // and from 780 to 1020 minutes give 4 + 4 = 8.0 hours.
                hoursSum += (x.FinishMinute - x.StartMinute) / 60d;
            }
            // Zero hours leaves the cell empty. The hour format, which shows 8 as "8.0 h", is set
            // either way.
            if (hoursSum > 0.0) { ws.SetValue(row.contents, beforeHoursCol, hoursSum); }
            ws.Cells[row.contents, beforeHoursCol, row.contents, beforeHoursCol].Style.Numberformat.Format = "#,##0.0 \\h";

            string beforeFormatted;
            if (beforeShifts.Length == 0) { beforeFormatted = ""; }
            else
            {
                // The shared buffer is cleared before each use, so text from an earlier row or
                // column cannot carry over. Example: the shifts above format as "08:00 - 12:00,
                // 13:00 - 17:00".
                shiftsBuf.Clear();
                var lastElem = beforeShifts.Length - 1;
                for (var i = 0; i <= lastElem; i++)
                {
                    var x = beforeShifts[i];
                    // Minutes are added to zeroTime, and TimeOnly wraps past midnight, so a finish
                    // at minute 1440 from a midnight zeroTime shows as 00:00.
                    shiftsBuf.Append(zeroTime.AddMinutes(x.StartMinute).ToString("HH:mm")).Append(" - ").Append(zeroTime.AddMinutes(x.FinishMinute).ToString("HH:mm"));
                    if (i < lastElem) shiftsBuf.Append(", ");
                }
                beforeFormatted = shiftsBuf.ToString();
            }
            maxShiftsBeforeLength.contents = Math.Max(maxShiftsBeforeLength.contents, TextRenderer.MeasureText(beforeFormatted, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, beforeFormatted);

            // The after side repeats the same steps with afterShifts.
            var afterHoursCol = col.contents++;
            var hoursSum2 = 0.0;
            for (var i = 0; i < afterShifts.Length; i++)
            {
                var x = afterShifts[i];
                hoursSum2 += (x.FinishMinute - x.StartMinute) / 60d;
            }
            if (hoursSum2 > 0.0) { ws.SetValue(row.contents, afterHoursCol, hoursSum2); }
            ws.Cells[row.contents, afterHoursCol, row.contents, afterHoursCol].Style.Numberformat.Format = "#,##0.0 \\h";

            string afterFormatted;
            if (afterShifts.Length == 0) { afterFormatted = ""; }
            else
            {
                shiftsBuf.Clear();
                var lastElem = afterShifts.Length - 1;
                for (var i = 0; i <= lastElem; i++)
                {
                    var x = afterShifts[i];
                    shiftsBuf.Append(zeroTime.AddMinutes(x.StartMinute).ToString("HH:mm")).Append(" - ").Append(zeroTime.AddMinutes(x.FinishMinute).ToString("HH:mm"));
                    if (i < lastElem) shiftsBuf.Append(", ");
                }
                afterFormatted = shiftsBuf.ToString();
            }
            maxShiftsAfterLength.contents = Math.Max(maxShiftsAfterLength.contents, TextRenderer.MeasureText(afterFormatted, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, afterFormatted);

            ws.Row(row.contents).Height = 18;
            ws.Row(row.contents).Style.VerticalAlignment = ExcelVerticalAlignment.Center;

            row.contents = row.contents + 1;
        }

        /// <summary>
        /// Writes a calendar row for an exception that was removed (-1), modified (0) or added (1).
        /// </summary>
        internal static void addExceptionRow(TextMeasurer textMeasurer, ExcelWorksheet ws, TypedIndexArray<Types.UnifiedCalendarVersion> calendarVersionsAfter, StringBuilder shiftsBuf, TimeOnly zeroTime, FSharpRef<int> row, FSharpRef<int> col, FSharpRef<int> maxNameLength, FSharpRef<int> maxShiftsBeforeLength, FSharpRef<int> maxShiftsAfterLength, DateTime date, WorkShift[] beforeShifts, WorkShift[] afterShifts, int revType, int calId)
        {
            // Same layout as addWorkweekRow, with the change kind taken from revType and the
            // exception's date in the third column.
            col.contents = 3;

            var actCalName = calendarVersionsAfter.rawArrayUnsafe[calId].Name;

            maxNameLength.contents = Math.Max(maxNameLength.contents, TextRenderer.MeasureText(actCalName, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, actCalName);

            // revType -1 means removed, 0 modified and 1 added; any other value throws.
            var revTypeToString =
                revType switch
                {
                    -1 => "Exception Removed",
                    0 => "Exception Modified",
                    1 => "Exception Added",
                    _ => throw new Exception("impossible")
                };
            ws.SetValue(row.contents, col.contents++, revTypeToString);
            // The month abbreviation follows the current culture's date format.
            ws.SetValue(row.contents, col.contents++, date.ToString("dd-MMM-yyyy"));

            var beforeHoursCol = col.contents++;
            var hoursSum = 0.0;
            for (var i = 0; i < beforeShifts.Length; i++)
            {
                var x = beforeShifts[i];
                hoursSum += (x.FinishMinute - x.StartMinute) / 60d;
            }
            if (hoursSum > 0.0) { ws.SetValue(row.contents, beforeHoursCol, hoursSum); }
            ws.Cells[row.contents, beforeHoursCol, row.contents, beforeHoursCol].Style.Numberformat.Format = "#,##0.0 \\h";

            string beforeFormatted;
            if (beforeShifts.Length == 0) { beforeFormatted = ""; }
            else
            {
                shiftsBuf.Clear();
                var lastElem = beforeShifts.Length - 1;
                for (var i = 0; i <= lastElem; i++)
                {
                    var x = beforeShifts[i];
                    shiftsBuf.Append(zeroTime.AddMinutes(x.StartMinute).ToString("HH:mm")).Append(" - ").Append(zeroTime.AddMinutes(x.FinishMinute).ToString("HH:mm"));
                    if (i < lastElem) shiftsBuf.Append(", ");
                }
                beforeFormatted = shiftsBuf.ToString();
            }
            maxShiftsBeforeLength.contents = Math.Max(maxShiftsBeforeLength.contents, TextRenderer.MeasureText(beforeFormatted, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, beforeFormatted);

            var afterHoursCol = col.contents++;
            var hoursSum2 = 0.0;
            for (var i = 0; i < afterShifts.Length; i++)
            {
                var x = afterShifts[i];
                hoursSum2 += (x.FinishMinute - x.StartMinute) / 60d;
            }
            if (hoursSum2 > 0.0) { ws.SetValue(row.contents, afterHoursCol, hoursSum2); }
            ws.Cells[row.contents, afterHoursCol, row.contents, afterHoursCol].Style.Numberformat.Format = "#,##0.0 \\h";

            string afterFormatted;
            if (afterShifts.Length == 0) { afterFormatted = ""; }
            else
            {
                shiftsBuf.Clear();
                var lastElem = afterShifts.Length - 1;
                for (var i = 0; i <= lastElem; i++)
                {
                    var x = afterShifts[i];
                    shiftsBuf.Append(zeroTime.AddMinutes(x.StartMinute).ToString("HH:mm")).Append(" - ").Append(zeroTime.AddMinutes(x.FinishMinute).ToString("HH:mm"));
                    if (i < lastElem) shiftsBuf.Append(", ");
                }
                afterFormatted = shiftsBuf.ToString();
            }
            maxShiftsAfterLength.contents = Math.Max(maxShiftsAfterLength.contents, TextRenderer.MeasureText(afterFormatted, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, afterFormatted);

            ws.Row(row.contents).Height = 18;
            ws.Row(row.contents).Style.VerticalAlignment = ExcelVerticalAlignment.Center;

            row.contents = row.contents + 1;
        }

        /// <summary>
        /// Writes a calendar row for a redefined time period conversion factor (hours per day, week, month or year).
        /// </summary>
        internal static void addTimePeriodRow<TBefore, TAfter>(TextMeasurer textMeasurer, ExcelWorksheet ws, TypedIndexArray<Types.UnifiedCalendarVersion> calendarVersionsAfter, FSharpRef<int> row, FSharpRef<int> col, FSharpRef<int> maxNameLength, int convFactorIdx, TBefore beforeFactor, TAfter afterFactor, int calId)
        {
            // Fits the seven columns of the other calendar rows: the factor values sit in the
            // hours columns, and the shift-text column after each one is skipped.
            col.contents = 3;

            var actCalName = calendarVersionsAfter.rawArrayUnsafe[calId].Name;
            maxNameLength.contents = Math.Max(maxNameLength.contents, TextRenderer.MeasureText(actCalName, textMeasurer.font).Width);
            ws.SetValue(row.contents, col.contents++, actCalName);

            ws.SetValue(row.contents, col.contents++, "Time Period Redefined");

            // convFactorIdx 0 to 3 selects the day, week, month or year factor; any other value
            // throws.
            var convFactorToString =
                        convFactorIdx switch
                        {
                            0 => "Hours/Day",
                            1 => "Hours/Week",
                            2 => "Hours/Month",
                            3 => "Hours/Year",
                            _ => throw new Exception("impossible")
                        };
            ws.SetValue(row.contents, col.contents++, convFactorToString);

            var beforeCol = col.contents++;
            // The generic factors are written as they are given, with the hour format applied.
            ws.SetValue(row.contents, beforeCol, beforeFactor);
            ws.Cells[row.contents, beforeCol, row.contents, beforeCol].Style.Numberformat.Format = "#,##0.0 \\h";
            col.contents = col.contents + 1;

            var afterCol = col.contents++;
            ws.SetValue(row.contents, afterCol, afterFactor);
            ws.Cells[row.contents, afterCol, row.contents, afterCol].Style.Numberformat.Format = "#,##0.0 \\h";
            col.contents = col.contents + 1;

            ws.Row(row.contents).Height = 18;
            ws.Row(row.contents).Style.VerticalAlignment = ExcelVerticalAlignment.Center;

            row.contents = row.contents + 1;
        }

        /// <summary>
        /// Link style of a relationship in the schedule before the revision.
        /// </summary>
        internal static LinkStyle getLinkStyleBefore(TypedIndexArray<ActivityInputs> activitiesBefore, TypedIndexArray<WeakCriticality> weakCriticalityBefore, RelationshipType relType, int predActId, int succActId)
        {
            // Same rule as getRowLinkStyleAfter, here on the activities and criticality before the
            // revision.
            var isSuccCritical = (weakCriticalityBefore.rawArrayUnsafe[succActId].data & 12) != 0;
            var type =
                (activitiesBefore.rawArrayUnsafe[predActId].predsOffset_activityType & 7) switch
                {
                    1 =>
                        relType switch
                        {
                            RelationshipType.FinishToStart => RelationshipType.StartToStart,
                            RelationshipType.FinishToFinish => RelationshipType.StartToFinish,
                            _ => relType
                        },
                    2 =>
                        relType switch
                        {
                            RelationshipType.StartToStart => RelationshipType.FinishToStart,
                            RelationshipType.StartToFinish => RelationshipType.FinishToFinish,
                            _ => relType
                        },
                    _ => relType
                };
            var wcPred = weakCriticalityBefore.rawArrayUnsafe[predActId];
            var isPredStartCritical = (wcPred.data & 4) == 4;
            var isPredFinishCritical = (wcPred.data & 8) == 8;
            switch (type)
            {
                case RelationshipType.FinishToStart:
                    { if (isPredFinishCritical && isSuccCritical) { return LinkStyle.Bold; } break; }
                case RelationshipType.StartToStart:
                    { if (isPredStartCritical && isSuccCritical) { return LinkStyle.Bold; } break; }
                case RelationshipType.FinishToFinish:
                    { if (isPredFinishCritical && isSuccCritical) { return LinkStyle.Bold; } break; }
                case RelationshipType.StartToFinish:
                    { if (isPredStartCritical && isSuccCritical) { return LinkStyle.Bold; } break; }
                default: break;
            }
            return LinkStyle.NormalGray;
        }

        /// <summary>
        /// Link style of a relationship in the schedule after the revision.
        /// </summary>
        internal static LinkStyle getLinkStyleAfter(TypedIndexArray<ActivityInputs> activitiesAfter, TypedIndexArray<WeakCriticality> weakCriticalityAfter, RelationshipType relType, int predActId, int succActId)
        {
            // Same rule again, on the activities and criticality after the revision.
            var isSuccCritical = (weakCriticalityAfter.rawArrayUnsafe[succActId].data & 12) != 0;
            var type =
                (activitiesAfter.rawArrayUnsafe[predActId].predsOffset_activityType & 7) switch
                {
                    1 =>
                        relType switch
                        {
                            RelationshipType.FinishToStart => RelationshipType.StartToStart,
                            RelationshipType.FinishToFinish => RelationshipType.StartToFinish,
                            _ => relType
                        },
                    2 =>
                        relType switch
                        {
                            RelationshipType.StartToStart => RelationshipType.FinishToStart,
                            RelationshipType.StartToFinish => RelationshipType.FinishToFinish,
                            _ => relType
                        },
                    _ => relType
                };
            var wcPred = weakCriticalityAfter.rawArrayUnsafe[predActId];
            var isPredStartCritical = (wcPred.data & 4) == 4;
            var isPredFinishCritical = (wcPred.data & 8) == 8;
            switch (type)
            {
                case RelationshipType.FinishToStart:
                    { if (isPredFinishCritical && isSuccCritical) { return LinkStyle.Bold; } break; }
                case RelationshipType.StartToStart:
                    { if (isPredStartCritical && isSuccCritical) { return LinkStyle.Bold; } break; }
                case RelationshipType.FinishToFinish:
                    { if (isPredFinishCritical && isSuccCritical) { return LinkStyle.Bold; } break; }
                case RelationshipType.StartToFinish:
                    { if (isPredStartCritical && isSuccCritical) { return LinkStyle.Bold; } break; }
                default: break;
            }
            return LinkStyle.NormalGray;
        }

        /// <summary>
        /// Gets the display label of a calendar, with its type in brackets where required, or "[none]".
        /// </summary>
        internal static string getCalendarLabel(Da.Arrows.Core.PartitionedDataset partitioned, FSharpValueOption<int> calId)
        {
            // A missing calendar id gives "[none]".
            if (calId.IsSome)
            {
                var calendar = partitioned.unified.schedule.calendars.items.rawArrayUnsafe[calId.Item];
                // The type is appended only when a calendar of another type shares the name.
                // Example: a project calendar "Standard" becomes "Standard [project]". Tag 0 gives
                // "Standard []", and tags other than 0, 2 and 3 give "[global]".
                if (calendar.sharesNameWithOtherCalType)
                {
                    var typeLabel =
                        calendar.calType.Tag switch
                        {
                            0 => "",
                            2 => "project",
                            3 => "resource",
                            _ => "global"
                        };
                    return string.Concat(calendar.name, " [", typeLabel, "]");
                }
                return calendar.name;
            }
            return "[none]";
        }

        /// <summary>
        /// Builds the summary statement describing the revisions of a period and their impact.
        /// </summary>
        internal static string getPeriodRevisionsStatement(PeriodData period, int numRevisions, int revisionImpact, string targetString, string impactString, string disclaimer)
        {
            // The statement takes one of three forms: no net impact, exactly one revision, or
            // several revisions. Example: period 4, one revision and impact 0 gives "In period 4,
            // there was 1 schedule revision..., but it had no net impact on the ...".
            if (revisionImpact == 0)
            {
                return $"In period {period.periodNumber}, there {(numRevisions == 1 ? "was" : "were")} {numRevisions.ToString("#,###")} schedule {(numRevisions == 1 ? "revision" : "revisions")}{disclaimer}, but {(numRevisions == 1 ? "it" : "they")} had no net impact on the {targetString}.";
            }

            // The direction comes from comparing the target finish at the half-step with the
            // target finish at period end. An earlier half-step date gives "advanced"; otherwise
            // the text says "retreated".
            var asAResult =
                $"As a result, the {targetString} {(DateTime.Compare(period.targetFinishAtHalfStep, period.targetFinishAtFinish) < 0 ? "advanced" : "retreated")} from {Da.Shared.Helpers.getP6DateOrDateTimeString(period.targetFinishAtHalfStep)} at the period half-step to {Da.Shared.Helpers.getP6DateOrDateTimeString(period.targetFinishAtFinish)} at the end of the period.";

            // impactString is inserted as it is given; revisionImpact only selects the no-impact
            // sentence when it is zero.
            if (numRevisions == 1)
            {
                return string.Concat(
                    $"In period {period.periodNumber}, there was one schedule revision, which caused {impactString} days of net revision impact to the {targetString}.",
                    "\n\n",
                    asAResult);
            }

            return string.Concat(
                $"In period {period.periodNumber}, there were {numRevisions.ToString("#,###")} schedule revisions{disclaimer}, some or all of which contributed to {impactString} days of net revision impact to the {targetString}.",
                "\n\n",
                asAResult);
        }

        /// <summary>
        /// Adds a sidebar entry for [table]: a link when the table is present in the workbook (remembering the first
        /// present table's label), otherwise a plain label.
        /// </summary>
        internal static void addSidebarEntry(PeriodData period, Dictionary<ReportUtils.RevisionTable, Tuple<ExcelWorksheet, int, int, int>> worksheetInfo, FSharpRef<FSharpValueOption<string>> firstPresentTableLabel, ExcelWorksheet ws, ReportUtils.RevisionTable hostTable, List<(bool, ExcelShape)> sidebarTextBoxes, ReportUtils.RevisionTable table, string label)
        {
            // For each table present, worksheetInfo holds its worksheet, first column, row after
            // the table and last column.
            if (worksheetInfo.TryGetValue(table, out var info))
            {
                int rowAfterTable = info.Item3;
                int firstColumnIndex = info.Item2;
                int lastColumnIndex = info.Item4;

                // Only the first present table's label is recorded; later calls leave it
                // unchanged.
                if (firstPresentTableLabel.contents.IsNone)
                {
                    firstPresentTableLabel.contents = FSharpValueOption<string>.NewValueSome(label);
                }

                // The link is placed five columns left of the table's first column. The call also
                // passes whether this entry is the host table.
                ReportUtils.addSidebarLink(ws, label, firstColumnIndex - 5, rowAfterTable, lastColumnIndex - 1, hostTable.Equals(table, LanguagePrimitives.GenericEqualityComparer), sidebarTextBoxes, period.periodNumber);
                return;
            }

            // A table absent from the workbook gets a plain label instead of a link.
            ReportUtils.addSidebarLabel(ws, label, sidebarTextBoxes);
        }
    }
}
