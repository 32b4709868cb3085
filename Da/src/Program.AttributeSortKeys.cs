/*
 * Provides F# function objects that read and change the primary and secondary sort keys in a
 * RevisionSortKeys value for three synthetic event kinds: calendar reassignment, activity type
 * change and constraint change. The getters take a state tuple and use only its Item2, the current
 * RevisionSortKeys. They return a label array, the position of the current key in
 * activityBeforeAfterFloatKeys, or whether that slot's direction is ascending. The setters ignore
 * the state and turn an index or a boolean into a Msg, with slot 1 for primary and slot 2 for
 * secondary. Index getters and key setters use the same key array, so a position read by one maps
 * back to the same key in the other.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Da.Shared;

namespace Da;

public static partial class Program
{
    internal sealed partial class CalendarSortLabels<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, string[]>
    {
        /// <summary>
        /// Because the class is generic, each closed T1,T2 combination gets its own shared
        /// instance, created once per type.
        /// </summary>
        internal static readonly CalendarSortLabels<T1, T2> Instance = new CalendarSortLabels<T1, T2>();
    }

    /// <summary>
    /// Returns the position in activityBeforeAfterFloatKeys of the key now set as calendar primary.
    /// FSharp.Core's FindIndex throws KeyNotFoundException rather than returning -1 when nothing
    /// matches, so the current key must be one of the array's entries. For example, if the array
    /// holds a, b, c and CalendarPrimary is (b, Ascending), the result is 1.
    /// </summary>
    [Serializable]
    internal sealed class CalendarPrimaryIndex<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, int>
    {
        public override int Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            TimelineModule.RevisionSortKeys keys = state.Item2;
            // A new predicate is built on every call because it has to capture these particular
            // keys. For the same reason the Is...Key classes have no shared Instance, unlike the
            // other classes here.
            return ArrayModule.FindIndex<RevisionKey>(new IsCalendarPrimaryKey(keys), activityBeforeAfterFloatKeys);
        }

        internal static readonly CalendarPrimaryIndex<T1, T2> Instance = new CalendarPrimaryIndex<T1, T2>();
    }

    /// <summary>
    /// Predicate for FindIndex that is true for the element equal to the calendar primary key held
    /// in Keys. The comparison goes through F#'s generic equality comparer rather than reference
    /// identity.
    /// </summary>
    [Serializable]
    internal sealed class IsCalendarPrimaryKey : FSharpFunc<RevisionKey, bool>
    {
        /// <summary>
        /// Set once by the constructor. Invoke reads only the CalendarPrimary pair, whose Item1 is
        /// the key and Item2 the direction.
        /// </summary>
        public TimelineModule.RevisionSortKeys Keys;

        internal IsCalendarPrimaryKey(TimelineModule.RevisionSortKeys keys)
        {
            Keys = keys;
        }

        public override bool Invoke(RevisionKey key)
        {
            RevisionKey current = Keys.CalendarPrimary.Item1;
            return key.Equals(current, LanguagePrimitives.GenericEqualityComparer);
        }
    }

    /// <summary>
    /// Builds the message that makes the key at idx the calendar primary sort key. The number 1
    /// marks the primary slot, as it does in every setter here. idx indexes
    /// activityBeforeAfterFloatKeys directly, so a value outside 0 to Length-1 throws
    /// IndexOutOfRangeException. With keys a, b, c and idx 2, the message carries c.
    /// </summary>
    [Serializable]
    internal sealed class SetCalendarPrimaryKey<T1, T2> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
    {
        public override Msg Invoke(int idx, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            return Msg.NewChangeRevisionSortKey(SyntheticEventKind.CalendarReassignedKind, 1, activityBeforeAfterFloatKeys[idx]);
        }

        internal static readonly SetCalendarPrimaryKey<T1, T2> Instance = new SetCalendarPrimaryKey<T1, T2>();
    }

    /// <summary>
    /// True only when the calendar primary direction equals Ascending. Descending, or any other
    /// RevisionKeyDirection value, gives false.
    /// </summary>
    [Serializable]
    internal sealed class IsCalendarPrimaryAscending<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, bool>
    {
        public override bool Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            RevisionKeyDirection direction = state.Item2.CalendarPrimary.Item2;
            return direction.Equals(RevisionKeyDirection.Ascending, LanguagePrimitives.GenericEqualityComparer);
        }

        internal static readonly IsCalendarPrimaryAscending<T1, T2> Instance = new IsCalendarPrimaryAscending<T1, T2>();
    }

    /// <summary>
    /// Inverse of IsCalendarPrimaryAscending: true becomes Ascending and false becomes Descending.
    /// The state argument is not read; the message carries only the kind, slot 1 and the direction.
    /// </summary>
    [Serializable]
    internal sealed class SetCalendarPrimaryDirection<T1, T2> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
    {
        public override Msg Invoke(bool isAsc, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            RevisionKeyDirection direction = isAsc ? RevisionKeyDirection.Ascending : RevisionKeyDirection.Descending;
            return Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.CalendarReassignedKind, 1, direction);
        }

        internal static readonly SetCalendarPrimaryDirection<T1, T2> Instance = new SetCalendarPrimaryDirection<T1, T2>();
    }

    /// <summary>
    /// Same lookup as CalendarPrimaryIndex, but it matches against the CalendarSecondary pair. It
    /// searches the same key array, so both calendar slots choose from one list of keys.
    /// </summary>
    [Serializable]
    internal sealed class CalendarSecondaryIndex<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, int>
    {
        public override int Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            TimelineModule.RevisionSortKeys keys = state.Item2;
            return ArrayModule.FindIndex<RevisionKey>(new IsCalendarSecondaryKey(keys), activityBeforeAfterFloatKeys);
        }

        internal static readonly CalendarSecondaryIndex<T1, T2> Instance = new CalendarSecondaryIndex<T1, T2>();
    }

    /// <summary>
    /// Matches the element equal to the calendar secondary key; otherwise it works like
    /// IsCalendarPrimaryKey.
    /// </summary>
    [Serializable]
    internal sealed class IsCalendarSecondaryKey : FSharpFunc<RevisionKey, bool>
    {
        public TimelineModule.RevisionSortKeys Keys;

        /// <summary>
        /// Keeps the whole RevisionSortKeys, although Invoke reads only its CalendarSecondary pair.
        /// </summary>
        internal IsCalendarSecondaryKey(TimelineModule.RevisionSortKeys keys)
        {
            Keys = keys;
        }

        public override bool Invoke(RevisionKey key)
        {
            RevisionKey current = Keys.CalendarSecondary.Item1;
            return key.Equals(current, LanguagePrimitives.GenericEqualityComparer);
        }
    }

    /// <summary>
    /// Slot 2 sends the chosen key to the secondary position for calendar reassignment. As with the
    /// primary setter, idx must be a valid index into activityBeforeAfterFloatKeys.
    /// </summary>
    [Serializable]
    internal sealed class SetCalendarSecondaryKey<T1, T2> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
    {
        public override Msg Invoke(int idx, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            return Msg.NewChangeRevisionSortKey(SyntheticEventKind.CalendarReassignedKind, 2, activityBeforeAfterFloatKeys[idx]);
        }

        internal static readonly SetCalendarSecondaryKey<T1, T2> Instance = new SetCalendarSecondaryKey<T1, T2>();
    }

    /// <summary>
    /// Reads Item2 of the CalendarSecondary pair, which holds the direction; Item1 holds the key.
    /// </summary>
    [Serializable]
    internal sealed class IsCalendarSecondaryAscending<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, bool>
    {
        public override bool Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            RevisionKeyDirection direction = state.Item2.CalendarSecondary.Item2;
            return direction.Equals(RevisionKeyDirection.Ascending, LanguagePrimitives.GenericEqualityComparer);
        }

        internal static readonly IsCalendarSecondaryAscending<T1, T2> Instance = new IsCalendarSecondaryAscending<T1, T2>();
    }

    /// <summary>
    /// Maps a boolean to a direction for the calendar secondary slot, so it pairs with
    /// IsCalendarSecondaryAscending. Passing back the value that getter returned produces a message
    /// that names the direction already stored.
    /// </summary>
    [Serializable]
    internal sealed class SetCalendarSecondaryDirection<T1, T2> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
    {
        public override Msg Invoke(bool isAsc, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            RevisionKeyDirection direction = isAsc ? RevisionKeyDirection.Ascending : RevisionKeyDirection.Descending;
            return Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.CalendarReassignedKind, 2, direction);
        }

        internal static readonly SetCalendarSecondaryDirection<T1, T2> Instance = new SetCalendarSecondaryDirection<T1, T2>();
    }

    /// <summary>
    /// Returns the same label array reference whatever the state, so any change a caller makes to
    /// it is seen by every later caller. ConstraintSortLabels returns this same field.
    /// </summary>
    [Serializable]
    internal sealed class ActivityTypeSortLabels<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, string[]>
    {
        public override string[] Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            return activityBeforeAfterFloatLabels;
        }

        internal static readonly ActivityTypeSortLabels<T1, T2> Instance = new ActivityTypeSortLabels<T1, T2>();
    }

    /// <summary>
    /// Finds the activity type primary key's position in the shared key array. It throws
    /// KeyNotFoundException if that key is not present.
    /// </summary>
    [Serializable]
    internal sealed class ActivityTypePrimaryIndex<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, int>
    {
        public override int Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            TimelineModule.RevisionSortKeys keys = state.Item2;
            return ArrayModule.FindIndex<RevisionKey>(new IsActivityTypePrimaryKey(keys), activityBeforeAfterFloatKeys);
        }

        internal static readonly ActivityTypePrimaryIndex<T1, T2> Instance = new ActivityTypePrimaryIndex<T1, T2>();
    }

    /// <summary>
    /// Predicate bound to one RevisionSortKeys value; it compares each candidate against
    /// ActivityTypePrimary.Item1.
    /// </summary>
    [Serializable]
    internal sealed class IsActivityTypePrimaryKey : FSharpFunc<RevisionKey, bool>
    {
        public TimelineModule.RevisionSortKeys Keys;

        internal IsActivityTypePrimaryKey(TimelineModule.RevisionSortKeys keys)
        {
            Keys = keys;
        }

        public override bool Invoke(RevisionKey key)
        {
            RevisionKey current = Keys.ActivityTypePrimary.Item1;
            return key.Equals(current, LanguagePrimitives.GenericEqualityComparer);
        }
    }

    /// <summary>
    /// Sends a message with ActivityTypeChangedKind, slot 1 and the key found at idx. The key is
    /// read from the array when the message is built, so later changes to the array do not affect
    /// it.
    /// </summary>
    [Serializable]
    internal sealed class SetActivityTypePrimaryKey<T1, T2> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
    {
        public override Msg Invoke(int idx, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            return Msg.NewChangeRevisionSortKey(SyntheticEventKind.ActivityTypeChangedKind, 1, activityBeforeAfterFloatKeys[idx]);
        }

        internal static readonly SetActivityTypePrimaryKey<T1, T2> Instance = new SetActivityTypePrimaryKey<T1, T2>();
    }

    /// <summary>
    /// Reports whether the activity type primary direction is Ascending; every other direction
    /// value counts as false.
    /// </summary>
    [Serializable]
    internal sealed class IsActivityTypePrimaryAscending<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, bool>
    {
        public override bool Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            RevisionKeyDirection direction = state.Item2.ActivityTypePrimary.Item2;
            return direction.Equals(RevisionKeyDirection.Ascending, LanguagePrimitives.GenericEqualityComparer);
        }

        internal static readonly IsActivityTypePrimaryAscending<T1, T2> Instance = new IsActivityTypePrimaryAscending<T1, T2>();
    }

    /// <summary>
    /// Sets the activity type primary direction from a boolean: true gives Ascending and false
    /// gives Descending. No other direction value can come out of this setter.
    /// </summary>
    [Serializable]
    internal sealed class SetActivityTypePrimaryDirection<T1, T2> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
    {
        public override Msg Invoke(bool isAsc, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            RevisionKeyDirection direction = isAsc ? RevisionKeyDirection.Ascending : RevisionKeyDirection.Descending;
            return Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.ActivityTypeChangedKind, 1, direction);
        }

        internal static readonly SetActivityTypePrimaryDirection<T1, T2> Instance = new SetActivityTypePrimaryDirection<T1, T2>();
    }

    /// <summary>
    /// Looks up the activity type secondary key by position in the same array the primary slot
    /// uses.
    /// </summary>
    [Serializable]
    internal sealed class ActivityTypeSecondaryIndex<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, int>
    {
        public override int Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            TimelineModule.RevisionSortKeys keys = state.Item2;
            return ArrayModule.FindIndex<RevisionKey>(new IsActivityTypeSecondaryKey(keys), activityBeforeAfterFloatKeys);
        }

        internal static readonly ActivityTypeSecondaryIndex<T1, T2> Instance = new ActivityTypeSecondaryIndex<T1, T2>();
    }

    /// <summary>
    /// Compares each candidate against ActivityTypeSecondary.Item1 using F#'s generic equality
    /// comparer.
    /// </summary>
    [Serializable]
    internal sealed class IsActivityTypeSecondaryKey : FSharpFunc<RevisionKey, bool>
    {
        public TimelineModule.RevisionSortKeys Keys;

        internal IsActivityTypeSecondaryKey(TimelineModule.RevisionSortKeys keys)
        {
            Keys = keys;
        }

        public override bool Invoke(RevisionKey key)
        {
            RevisionKey current = Keys.ActivityTypeSecondary.Item1;
            return key.Equals(current, LanguagePrimitives.GenericEqualityComparer);
        }
    }

    /// <summary>
    /// Secondary counterpart of SetActivityTypePrimaryKey: it has the same kind but slot 2. An
    /// out-of-range idx throws before any message is created.
    /// </summary>
    [Serializable]
    internal sealed class SetActivityTypeSecondaryKey<T1, T2> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
    {
        public override Msg Invoke(int idx, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            return Msg.NewChangeRevisionSortKey(SyntheticEventKind.ActivityTypeChangedKind, 2, activityBeforeAfterFloatKeys[idx]);
        }

        internal static readonly SetActivityTypeSecondaryKey<T1, T2> Instance = new SetActivityTypeSecondaryKey<T1, T2>();
    }

    /// <summary>
    /// Direction check for the activity type secondary slot, read from the second item of its pair.
    /// </summary>
    [Serializable]
    internal sealed class IsActivityTypeSecondaryAscending<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, bool>
    {
        public override bool Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            RevisionKeyDirection direction = state.Item2.ActivityTypeSecondary.Item2;
            return direction.Equals(RevisionKeyDirection.Ascending, LanguagePrimitives.GenericEqualityComparer);
        }

        internal static readonly IsActivityTypeSecondaryAscending<T1, T2> Instance = new IsActivityTypeSecondaryAscending<T1, T2>();
    }

    /// <summary>
    /// Emits a direction change for ActivityTypeChangedKind slot 2. The state tuple passed in plays
    /// no part in the result.
    /// </summary>
    [Serializable]
    internal sealed class SetActivityTypeSecondaryDirection<T1, T2> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
    {
        public override Msg Invoke(bool isAsc, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            RevisionKeyDirection direction = isAsc ? RevisionKeyDirection.Ascending : RevisionKeyDirection.Descending;
            return Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.ActivityTypeChangedKind, 2, direction);
        }

        internal static readonly SetActivityTypeSecondaryDirection<T1, T2> Instance = new SetActivityTypeSecondaryDirection<T1, T2>();
    }

    /// <summary>
    /// Constraint sort options use the same label array as the other kinds, so they show the same
    /// list of choices.
    /// </summary>
    [Serializable]
    internal sealed class ConstraintSortLabels<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, string[]>
    {
        public override string[] Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            return activityBeforeAfterFloatLabels;
        }

        internal static readonly ConstraintSortLabels<T1, T2> Instance = new ConstraintSortLabels<T1, T2>();
    }

    /// <summary>
    /// Position of the constraint primary key in activityBeforeAfterFloatKeys. For example, with
    /// keys a, b, c and ConstraintPrimary keyed on a, the result is 0.
    /// </summary>
    [Serializable]
    internal sealed class ConstraintPrimaryIndex<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, int>
    {
        public override int Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            TimelineModule.RevisionSortKeys keys = state.Item2;
            return ArrayModule.FindIndex<RevisionKey>(new IsConstraintPrimaryKey(keys), activityBeforeAfterFloatKeys);
        }

        internal static readonly ConstraintPrimaryIndex<T1, T2> Instance = new ConstraintPrimaryIndex<T1, T2>();
    }

    /// <summary>
    /// Predicate matching ConstraintPrimary.Item1. It is created per lookup because it captures the
    /// keys it compares against.
    /// </summary>
    [Serializable]
    internal sealed class IsConstraintPrimaryKey : FSharpFunc<RevisionKey, bool>
    {
        public TimelineModule.RevisionSortKeys Keys;

        internal IsConstraintPrimaryKey(TimelineModule.RevisionSortKeys keys)
        {
            Keys = keys;
        }

        public override bool Invoke(RevisionKey key)
        {
            RevisionKey current = Keys.ConstraintPrimary.Item1;
            return key.Equals(current, LanguagePrimitives.GenericEqualityComparer);
        }
    }

    /// <summary>
    /// Uses ConstraintChangedKind with slot 1, so only the constraint primary key is targeted by
    /// this message.
    /// </summary>
    [Serializable]
    internal sealed class SetConstraintPrimaryKey<T1, T2> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
    {
        public override Msg Invoke(int idx, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            return Msg.NewChangeRevisionSortKey(SyntheticEventKind.ConstraintChangedKind, 1, activityBeforeAfterFloatKeys[idx]);
        }

        internal static readonly SetConstraintPrimaryKey<T1, T2> Instance = new SetConstraintPrimaryKey<T1, T2>();
    }

    /// <summary>
    /// True only when the constraint primary direction is Ascending.
    /// </summary>
    [Serializable]
    internal sealed class IsConstraintPrimaryAscending<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, bool>
    {
        public override bool Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            RevisionKeyDirection direction = state.Item2.ConstraintPrimary.Item2;
            return direction.Equals(RevisionKeyDirection.Ascending, LanguagePrimitives.GenericEqualityComparer);
        }

        internal static readonly IsConstraintPrimaryAscending<T1, T2> Instance = new IsConstraintPrimaryAscending<T1, T2>();
    }

    /// <summary>
    /// The boolean chooses between the two directions; the kind and slot 1 identify which sort key
    /// they apply to.
    /// </summary>
    [Serializable]
    internal sealed class SetConstraintPrimaryDirection<T1, T2> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
    {
        public override Msg Invoke(bool isAsc, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            RevisionKeyDirection direction = isAsc ? RevisionKeyDirection.Ascending : RevisionKeyDirection.Descending;
            return Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.ConstraintChangedKind, 1, direction);
        }

        internal static readonly SetConstraintPrimaryDirection<T1, T2> Instance = new SetConstraintPrimaryDirection<T1, T2>();
    }

    /// <summary>
    /// Same search as ConstraintPrimaryIndex, but matched against the ConstraintSecondary pair. A
    /// key missing from the array makes FindIndex throw.
    /// </summary>
    [Serializable]
    internal sealed class ConstraintSecondaryIndex<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, int>
    {
        public override int Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            TimelineModule.RevisionSortKeys keys = state.Item2;
            return ArrayModule.FindIndex<RevisionKey>(new IsConstraintSecondaryKey(keys), activityBeforeAfterFloatKeys);
        }

        internal static readonly ConstraintSecondaryIndex<T1, T2> Instance = new ConstraintSecondaryIndex<T1, T2>();
    }

    /// <summary>
    /// Compares each candidate key with ConstraintSecondary.Item1; the direction in Item2 is not
    /// considered.
    /// </summary>
    [Serializable]
    internal sealed class IsConstraintSecondaryKey : FSharpFunc<RevisionKey, bool>
    {
        public TimelineModule.RevisionSortKeys Keys;

        internal IsConstraintSecondaryKey(TimelineModule.RevisionSortKeys keys)
        {
            Keys = keys;
        }

        public override bool Invoke(RevisionKey key)
        {
            RevisionKey current = Keys.ConstraintSecondary.Item1;
            return key.Equals(current, LanguagePrimitives.GenericEqualityComparer);
        }
    }

    /// <summary>
    /// Slot 2 with ConstraintChangedKind. The key is taken from activityBeforeAfterFloatKeys at
    /// idx, so idx must fall within the array.
    /// </summary>
    [Serializable]
    internal sealed class SetConstraintSecondaryKey<T1, T2> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, Msg>
    {
        public override Msg Invoke(int idx, Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            return Msg.NewChangeRevisionSortKey(SyntheticEventKind.ConstraintChangedKind, 2, activityBeforeAfterFloatKeys[idx]);
        }

        internal static readonly SetConstraintSecondaryKey<T1, T2> Instance = new SetConstraintSecondaryKey<T1, T2>();
    }

    /// <summary>
    /// Reads the constraint secondary direction and compares it with Ascending using F#'s generic
    /// equality comparer. Descending gives false.
    /// </summary>
    [Serializable]
    internal sealed class IsConstraintSecondaryAscending<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, bool>
    {
        public override bool Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> state)
        {
            RevisionKeyDirection direction = state.Item2.ConstraintSecondary.Item2;
            return direction.Equals(RevisionKeyDirection.Ascending, LanguagePrimitives.GenericEqualityComparer);
        }

        internal static readonly IsConstraintSecondaryAscending<T1, T2> Instance = new IsConstraintSecondaryAscending<T1, T2>();
    }
}
