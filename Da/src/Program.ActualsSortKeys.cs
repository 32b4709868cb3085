/*
 * Supplies the per-row callbacks that display and edit revision sort keys for several synthetic
 * event kinds, each for key slot 1 or 2. Each callback receives a pair whose second item holds the
 * current RevisionSortKeys. Four kinds of callback work together. One returns the label array to
 * show, and one finds the position of the current key in the matching key array. Another turns a
 * chosen position back into a ChangeRevisionSortKey message by indexing that same key array. The
 * last two read whether the slot is ascending and turn a toggled bool into a
 * ChangeRevisionSortKeyDirection message.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Da.Shared;

namespace Da
{
    public static partial class Program
    {
        /// <summary>
        /// Builds the direction-change message for slot 2 of the ConstraintChanged kind. The first
        /// curried argument is the new toggle state and the row item is ignored. true maps to
        /// Ascending and false to Descending, so the message always carries one of those two
        /// values.
        /// </summary>
        internal sealed class ConstraintChangedKey2DirectionMsg<T1, T2> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
        {
            /// <summary>
            /// The closure captures nothing, so one shared instance per T1/T2 instantiation is
            /// enough; every Instance field below follows the same pattern.
            /// </summary>
            internal static readonly ConstraintChangedKey2DirectionMsg<T1, T2> Instance = new ConstraintChangedKey2DirectionMsg<T1, T2>();

            /// <summary>
            /// OptimizedClosures lets callers pass both curried arguments in a single Invoke
            /// instead of building an intermediate closure.
            /// </summary>
            public override Msg Invoke(bool isAsc, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                return Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.ConstraintChangedKind, 2, isAsc ? RevisionKeyDirection.Ascending : RevisionKeyDirection.Descending);
            }
        }

        /// <summary>
        /// Returns the display labels for slot 1 of ActualStartImproperlyChanged regardless of the
        /// row, so every row shows the same list.
        /// </summary>
        internal sealed class ActualStartImproperlyChangedKey1Labels<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, string[]>
        {
            internal static readonly ActualStartImproperlyChangedKey1Labels<T1, T2> Instance = new ActualStartImproperlyChangedKey1Labels<T1, T2>();

            public override string[] Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                // The ActualFinish label callbacks return this same array, so it is shared between
                // the start and finish kinds.
                return activityBeforeAfterFloatLabels;
            }
        }

        /// <summary>
        /// Finds the position of the slot-1 key in activityBeforeAfterFloatKeys, for example 2 when
        /// the current key is the third element. ArrayModule.FindIndex throws KeyNotFoundException
        /// when no element matches, so the current key must always be a member of that array.
        /// </summary>
        internal sealed class ActualStartImproperlyChangedKey1Index<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, int>
        {
            internal static readonly ActualStartImproperlyChangedKey1Index<T1, T2> Instance = new ActualStartImproperlyChangedKey1Index<T1, T2>();

            public override int Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                // A fresh Matches closure is built on each call because it must capture this row's
                // sort keys.
                return ArrayModule.FindIndex(new ActualStartImproperlyChangedKey1Matches(item.Item2), activityBeforeAfterFloatKeys);
            }
        }

        /// <summary>
        /// Predicate for FindIndex that is true when a candidate key equals the key stored in slot
        /// 1 for ActualStartImproperlyChanged.
        /// </summary>
        internal sealed class ActualStartImproperlyChangedKey1Matches : FSharpFunc<RevisionKey, bool>
        {
            /// <summary>
            /// Captured per call. The slot values are tuples whose Item1 is the key and Item2 the
            /// direction.
            /// </summary>
            private readonly TimelineModule.RevisionSortKeys sortKeys;

            internal ActualStartImproperlyChangedKey1Matches(TimelineModule.RevisionSortKeys sortKeys)
            {
                this.sortKeys = sortKeys;
            }

            public override bool Invoke(RevisionKey key)
            {
                // Uses F# generic equality, so keys compare structurally rather than by reference.
                return key.Equals(sortKeys.ActualStartImproperlyChangedKey1.Item1, LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// Turns a chosen position back into a key change for slot 1. The row item is ignored.
        /// </summary>
        internal sealed class ActualStartImproperlyChangedKey1Msg<T1, T2> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
        {
            internal static readonly ActualStartImproperlyChangedKey1Msg<T1, T2> Instance = new ActualStartImproperlyChangedKey1Msg<T1, T2>();

            public override Msg Invoke(int idx, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                // Reads from the same array that the Index callback searches, so a position it
                // returned maps back to the same key. An index outside the array throws
                // IndexOutOfRangeException.
                return Msg.NewChangeRevisionSortKey(SyntheticEventKind.ActualStartImproperlyChangedKind, 1, activityBeforeAfterFloatKeys[idx]);
            }
        }

        /// <summary>
        /// True only when the slot-1 direction equals Ascending; any other direction gives false.
        /// </summary>
        internal sealed class ActualStartImproperlyChangedKey1IsAscending<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, bool>
        {
            internal static readonly ActualStartImproperlyChangedKey1IsAscending<T1, T2> Instance = new ActualStartImproperlyChangedKey1IsAscending<T1, T2>();

            public override bool Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                // Item2 of the slot tuple is the direction and Item1 is the key.
                return item.Item2.ActualStartImproperlyChangedKey1.Item2.Equals(RevisionKeyDirection.Ascending, LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// Mirror of the IsAscending callback. A toggle that was read as true and is sent back as
        /// true produces Ascending again, so the round trip keeps the direction unchanged.
        /// </summary>
        internal sealed class ActualStartImproperlyChangedKey1DirectionMsg<T1, T2> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
        {
            internal static readonly ActualStartImproperlyChangedKey1DirectionMsg<T1, T2> Instance = new ActualStartImproperlyChangedKey1DirectionMsg<T1, T2>();

            public override Msg Invoke(bool isAsc, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                // The slot number 1 is passed as a literal int, so the callback must agree with
                // the slot that its IsAscending partner reads.
                return Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.ActualStartImproperlyChangedKind, 1, isAsc ? RevisionKeyDirection.Ascending : RevisionKeyDirection.Descending);
            }
        }

        /// <summary>
        /// Same lookup as slot 1 but against ActualStartImproperlyChangedKey2. Both slots search
        /// one key array, so they offer identical choices.
        /// </summary>
        internal sealed class ActualStartImproperlyChangedKey2Index<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, int>
        {
            internal static readonly ActualStartImproperlyChangedKey2Index<T1, T2> Instance = new ActualStartImproperlyChangedKey2Index<T1, T2>();

            public override int Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                // Throws KeyNotFoundException if slot 2 holds a key that is absent from
                // activityBeforeAfterFloatKeys.
                return ArrayModule.FindIndex(new ActualStartImproperlyChangedKey2Matches(item.Item2), activityBeforeAfterFloatKeys);
            }
        }

        /// <summary>
        /// Slot-2 predicate for ActualStartImproperlyChanged, built fresh for each Index call
        /// around that row's sort keys.
        /// </summary>
        internal sealed class ActualStartImproperlyChangedKey2Matches : FSharpFunc<RevisionKey, bool>
        {
            private readonly TimelineModule.RevisionSortKeys sortKeys;

            internal ActualStartImproperlyChangedKey2Matches(TimelineModule.RevisionSortKeys sortKeys)
            {
                this.sortKeys = sortKeys;
            }

            public override bool Invoke(RevisionKey key)
            {
                // Compares against the key part (Item1) of slot 2 only; the direction is not
                // considered.
                return key.Equals(sortKeys.ActualStartImproperlyChangedKey2.Item1, LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// Position-to-message callback for slot 2. Choosing position 0 yields
        /// ChangeRevisionSortKey(ActualStartImproperlyChangedKind, 2, first key of the array).
        /// </summary>
        internal sealed class ActualStartImproperlyChangedKey2Msg<T1, T2> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
        {
            internal static readonly ActualStartImproperlyChangedKey2Msg<T1, T2> Instance = new ActualStartImproperlyChangedKey2Msg<T1, T2>();

            public override Msg Invoke(int idx, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                // The kind and slot are fixed, so only the chosen key varies between messages.
                return Msg.NewChangeRevisionSortKey(SyntheticEventKind.ActualStartImproperlyChangedKind, 2, activityBeforeAfterFloatKeys[idx]);
            }
        }

        /// <summary>
        /// Reports whether slot 2 of ActualStartImproperlyChanged is currently ascending.
        /// </summary>
        internal sealed class ActualStartImproperlyChangedKey2IsAscending<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, bool>
        {
            internal static readonly ActualStartImproperlyChangedKey2IsAscending<T1, T2> Instance = new ActualStartImproperlyChangedKey2IsAscending<T1, T2>();

            public override bool Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                return item.Item2.ActualStartImproperlyChangedKey2.Item2.Equals(RevisionKeyDirection.Ascending, LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// Emits the slot-2 direction change for ActualStartImproperlyChanged; false becomes
        /// Descending.
        /// </summary>
        internal sealed class ActualStartImproperlyChangedKey2DirectionMsg<T1, T2> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
        {
            internal static readonly ActualStartImproperlyChangedKey2DirectionMsg<T1, T2> Instance = new ActualStartImproperlyChangedKey2DirectionMsg<T1, T2>();

            public override Msg Invoke(bool isAsc, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                return Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.ActualStartImproperlyChangedKind, 2, isAsc ? RevisionKeyDirection.Ascending : RevisionKeyDirection.Descending);
            }
        }

        /// <summary>
        /// ActualFinishImproperlyChanged reuses the activity label array, so any change to that
        /// array affects both the start and finish choices.
        /// </summary>
        internal sealed class ActualFinishImproperlyChangedKey1Labels<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, string[]>
        {
            internal static readonly ActualFinishImproperlyChangedKey1Labels<T1, T2> Instance = new ActualFinishImproperlyChangedKey1Labels<T1, T2>();

            public override string[] Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                return activityBeforeAfterFloatLabels;
            }
        }

        /// <summary>
        /// Locates the slot-1 finish key within the shared activity key array; a missing key
        /// throws.
        /// </summary>
        internal sealed class ActualFinishImproperlyChangedKey1Index<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, int>
        {
            internal static readonly ActualFinishImproperlyChangedKey1Index<T1, T2> Instance = new ActualFinishImproperlyChangedKey1Index<T1, T2>();

            public override int Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                // The Index result and the Msg index refer to the same array, so positions stay
                // consistent between reading and writing the key.
                return ArrayModule.FindIndex(new ActualFinishImproperlyChangedKey1Matches(item.Item2), activityBeforeAfterFloatKeys);
            }
        }

        /// <summary>
        /// Equality predicate against the slot-1 key for ActualFinishImproperlyChanged.
        /// </summary>
        internal sealed class ActualFinishImproperlyChangedKey1Matches : FSharpFunc<RevisionKey, bool>
        {
            private readonly TimelineModule.RevisionSortKeys sortKeys;

            internal ActualFinishImproperlyChangedKey1Matches(TimelineModule.RevisionSortKeys sortKeys)
            {
                this.sortKeys = sortKeys;
            }

            public override bool Invoke(RevisionKey key)
            {
                return key.Equals(sortKeys.ActualFinishImproperlyChangedKey1.Item1, LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// Builds ChangeRevisionSortKey for ActualFinishImproperlyChanged slot 1 from the selected
        /// position.
        /// </summary>
        internal sealed class ActualFinishImproperlyChangedKey1Msg<T1, T2> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
        {
            internal static readonly ActualFinishImproperlyChangedKey1Msg<T1, T2> Instance = new ActualFinishImproperlyChangedKey1Msg<T1, T2>();

            public override Msg Invoke(int idx, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                return Msg.NewChangeRevisionSortKey(SyntheticEventKind.ActualFinishImproperlyChangedKind, 1, activityBeforeAfterFloatKeys[idx]);
            }
        }

        /// <summary>
        /// Direction check for finish slot 1; only Ascending returns true.
        /// </summary>
        internal sealed class ActualFinishImproperlyChangedKey1IsAscending<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, bool>
        {
            internal static readonly ActualFinishImproperlyChangedKey1IsAscending<T1, T2> Instance = new ActualFinishImproperlyChangedKey1IsAscending<T1, T2>();

            public override bool Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                return item.Item2.ActualFinishImproperlyChangedKey1.Item2.Equals(RevisionKeyDirection.Ascending, LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// Direction message for finish slot 1, mapping the bool onto the two direction values.
        /// </summary>
        internal sealed class ActualFinishImproperlyChangedKey1DirectionMsg<T1, T2> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
        {
            internal static readonly ActualFinishImproperlyChangedKey1DirectionMsg<T1, T2> Instance = new ActualFinishImproperlyChangedKey1DirectionMsg<T1, T2>();

            public override Msg Invoke(bool isAsc, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                return Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.ActualFinishImproperlyChangedKind, 1, isAsc ? RevisionKeyDirection.Ascending : RevisionKeyDirection.Descending);
            }
        }

        /// <summary>
        /// Slot-2 position lookup for ActualFinishImproperlyChanged, searching the same array as
        /// slot 1.
        /// </summary>
        internal sealed class ActualFinishImproperlyChangedKey2Index<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, int>
        {
            internal static readonly ActualFinishImproperlyChangedKey2Index<T1, T2> Instance = new ActualFinishImproperlyChangedKey2Index<T1, T2>();

            public override int Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                return ArrayModule.FindIndex(new ActualFinishImproperlyChangedKey2Matches(item.Item2), activityBeforeAfterFloatKeys);
            }
        }

        /// <summary>
        /// Predicate capturing one row's sort keys and matching finish slot 2.
        /// </summary>
        internal sealed class ActualFinishImproperlyChangedKey2Matches : FSharpFunc<RevisionKey, bool>
        {
            private readonly TimelineModule.RevisionSortKeys sortKeys;

            internal ActualFinishImproperlyChangedKey2Matches(TimelineModule.RevisionSortKeys sortKeys)
            {
                this.sortKeys = sortKeys;
            }

            public override bool Invoke(RevisionKey key)
            {
                return key.Equals(sortKeys.ActualFinishImproperlyChangedKey2.Item1, LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// Maps a chosen position to a slot-2 finish key change; positions past the array end
        /// throw.
        /// </summary>
        internal sealed class ActualFinishImproperlyChangedKey2Msg<T1, T2> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
        {
            internal static readonly ActualFinishImproperlyChangedKey2Msg<T1, T2> Instance = new ActualFinishImproperlyChangedKey2Msg<T1, T2>();

            public override Msg Invoke(int idx, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                return Msg.NewChangeRevisionSortKey(SyntheticEventKind.ActualFinishImproperlyChangedKind, 2, activityBeforeAfterFloatKeys[idx]);
            }
        }

        /// <summary>
        /// True when finish slot 2 is Ascending.
        /// </summary>
        internal sealed class ActualFinishImproperlyChangedKey2IsAscending<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, bool>
        {
            internal static readonly ActualFinishImproperlyChangedKey2IsAscending<T1, T2> Instance = new ActualFinishImproperlyChangedKey2IsAscending<T1, T2>();

            public override bool Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                return item.Item2.ActualFinishImproperlyChangedKey2.Item2.Equals(RevisionKeyDirection.Ascending, LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// Direction message for finish slot 2.
        /// </summary>
        internal sealed class ActualFinishImproperlyChangedKey2DirectionMsg<T1, T2> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
        {
            internal static readonly ActualFinishImproperlyChangedKey2DirectionMsg<T1, T2> Instance = new ActualFinishImproperlyChangedKey2DirectionMsg<T1, T2>();

            public override Msg Invoke(bool isAsc, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                return Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.ActualFinishImproperlyChangedKind, 2, isAsc ? RevisionKeyDirection.Ascending : RevisionKeyDirection.Descending);
            }
        }

        /// <summary>
        /// ForecastDurationChanged has its own label and key arrays, separate from the activity
        /// ones used above.
        /// </summary>
        internal sealed class ForecastDurationChangedKey1Labels<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, string[]>
        {
            internal static readonly ForecastDurationChangedKey1Labels<T1, T2> Instance = new ForecastDurationChangedKey1Labels<T1, T2>();

            public override string[] Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                // Returned unchanged for every row, as with the other label callbacks.
                return forecastDurationChangedKeyLabels;
            }
        }

        /// <summary>
        /// Searches forecastDurationChangedKeys for the slot-1 key. A key taken from the activity
        /// array would not be found here and would throw.
        /// </summary>
        internal sealed class ForecastDurationChangedKey1Index<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, int>
        {
            internal static readonly ForecastDurationChangedKey1Index<T1, T2> Instance = new ForecastDurationChangedKey1Index<T1, T2>();

            public override int Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                // Index and Msg for this kind both use forecastDurationChangedKeys, so positions
                // agree.
                return ArrayModule.FindIndex(new ForecastDurationChangedKey1Matches(item.Item2), forecastDurationChangedKeys);
            }
        }

        /// <summary>
        /// Matches the slot-1 ForecastDurationChanged key by F# structural equality.
        /// </summary>
        internal sealed class ForecastDurationChangedKey1Matches : FSharpFunc<RevisionKey, bool>
        {
            private readonly TimelineModule.RevisionSortKeys sortKeys;

            internal ForecastDurationChangedKey1Matches(TimelineModule.RevisionSortKeys sortKeys)
            {
                this.sortKeys = sortKeys;
            }

            public override bool Invoke(RevisionKey key)
            {
                return key.Equals(sortKeys.ForecastDurationChangedKey1.Item1, LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// Converts a selected position into a slot-1 key change for ForecastDurationChanged.
        /// </summary>
        internal sealed class ForecastDurationChangedKey1Msg<T1, T2> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
        {
            internal static readonly ForecastDurationChangedKey1Msg<T1, T2> Instance = new ForecastDurationChangedKey1Msg<T1, T2>();

            public override Msg Invoke(int idx, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                // Indexes the forecast key array, not the activity one.
                return Msg.NewChangeRevisionSortKey(SyntheticEventKind.ForecastDurationChangedKind, 1, forecastDurationChangedKeys[idx]);
            }
        }

        /// <summary>
        /// Direction check for ForecastDurationChanged slot 1.
        /// </summary>
        internal sealed class ForecastDurationChangedKey1IsAscending<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, bool>
        {
            internal static readonly ForecastDurationChangedKey1IsAscending<T1, T2> Instance = new ForecastDurationChangedKey1IsAscending<T1, T2>();

            public override bool Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                return item.Item2.ForecastDurationChangedKey1.Item2.Equals(RevisionKeyDirection.Ascending, LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// Slot-1 direction message for ForecastDurationChanged.
        /// </summary>
        internal sealed class ForecastDurationChangedKey1DirectionMsg<T1, T2> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
        {
            internal static readonly ForecastDurationChangedKey1DirectionMsg<T1, T2> Instance = new ForecastDurationChangedKey1DirectionMsg<T1, T2>();

            public override Msg Invoke(bool isAsc, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                return Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.ForecastDurationChangedKind, 1, isAsc ? RevisionKeyDirection.Ascending : RevisionKeyDirection.Descending);
            }
        }

        /// <summary>
        /// Slot-2 lookup for ForecastDurationChanged against the forecast key array.
        /// </summary>
        internal sealed class ForecastDurationChangedKey2Index<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, int>
        {
            internal static readonly ForecastDurationChangedKey2Index<T1, T2> Instance = new ForecastDurationChangedKey2Index<T1, T2>();

            public override int Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> item)
            {
                return ArrayModule.FindIndex(new ForecastDurationChangedKey2Matches(item.Item2), forecastDurationChangedKeys);
            }
        }

        /// <summary>
        /// Predicate for ForecastDurationChanged slot 2, holding the row's sort keys captured at
        /// lookup time.
        /// </summary>
        internal sealed class ForecastDurationChangedKey2Matches : FSharpFunc<RevisionKey, bool>
        {
            private readonly TimelineModule.RevisionSortKeys sortKeys;

            internal ForecastDurationChangedKey2Matches(TimelineModule.RevisionSortKeys sortKeys)
            {
                this.sortKeys = sortKeys;
            }

            public override bool Invoke(RevisionKey key)
            {
                return key.Equals(sortKeys.ForecastDurationChangedKey2.Item1, LanguagePrimitives.GenericEqualityComparer);
            }
        }

        internal sealed partial class ForecastDurationChangedKey2Msg<T1, T2> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
        {
            /// <summary>
            /// Parameterless constructor; the closure takes no captured state, like the other Msg
            /// callbacks.
            /// </summary>
            internal ForecastDurationChangedKey2Msg()
            {
            }
        }
    }
}
