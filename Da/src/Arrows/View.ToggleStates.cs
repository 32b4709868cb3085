/*
 * Small immutable types nested in the static partial class View, each with its own equality,
 * hashing and ordering rules. ReportInstant is a class of two tagged cases with shared instances.
 * ToggleArrowAction is a struct that pairs an Add or Remove tag with an int.
 * ActivityContingencyState holds four flags that are compared in field order. Every
 * IStructuralEquatable and IStructuralComparable method ignores the comparer it is given and calls
 * the typed Equals or CompareTo, so structural and ordinary comparisons always agree.
 */
using System;
using System.Collections;
using Controls;

namespace Da.Arrows;

public static partial class View
{
    [Serializable]
    public sealed class ReportInstant : IEquatable<ReportInstant>, IStructuralEquatable, IComparable<ReportInstant>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// PeriodStart and PeriodHalfStep return these two cached instances, but Equals works on
        /// Tag, so a separate instance with the same tag still compares equal.
        /// </summary>
        private static readonly ReportInstant _periodStart = new ReportInstant(0);
        private static readonly ReportInstant _periodHalfStep = new ReportInstant(1);

        internal ReportInstant(int tag)
        {
            Tag = tag;
        }

        public static ReportInstant PeriodStart => _periodStart;

        public bool IsPeriodStart => Tag == 0;

        public static ReportInstant PeriodHalfStep => _periodHalfStep;

        public bool IsPeriodHalfStep => Tag == 1;

        public int Tag { get; }

        public override string ToString()
        {
            // Any tag other than 0 prints as "PeriodHalfStep", including tags that the internal
            // constructor accepts beyond 0 and 1.
            return IsPeriodStart ? "PeriodStart" : "PeriodHalfStep";
        }

        public int CompareTo(ReportInstant obj)
        {
            // A null argument sorts before every instance, so CompareTo(null) returns 1.
            if (obj == null)
            {
                return 1;
            }
            // The result is the tag difference, so PeriodHalfStep.CompareTo(PeriodStart) gives 1 -
            // 0 = 1.
            return Tag == obj.Tag ? 0 : Tag - obj.Tag;
        }

        public int CompareTo(object obj)
        {
            // Casting a non-null object of another type throws InvalidCastException, while a null
            // object reaches the typed overload and returns 1.
            return CompareTo((ReportInstant)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            return CompareTo((ReportInstant)obj);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // The hash is the tag itself, so equal instances always share a hash.
            return Tag;
        }

        public override int GetHashCode()
        {
            return Tag;
        }

        public bool Equals(ReportInstant obj, IEqualityComparer comp)
        {
            return Equals(obj);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is ReportInstant other && Equals(other, comp);
        }

        public bool Equals(ReportInstant obj)
        {
            return obj != null && Tag == obj.Tag;
        }

        public override bool Equals(object obj)
        {
            return obj is ReportInstant other && Equals(other);
        }
    }

    [Serializable]
    public readonly struct ToggleArrowAction : IEquatable<ToggleArrowAction>, IStructuralEquatable, IComparable<ToggleArrowAction>, IComparable, IStructuralComparable
    {
        private readonly int _item;
        private readonly int _tag;

        /// <summary>
        /// The constructor is private, so values come only from NewAdd, which uses tag 0, or
        /// NewRemove, which uses tag 1. A default struct value has tag 0 and item 0 and so reads as
        /// Add 0.
        /// </summary>
        private ToggleArrowAction(int tag, int item)
        {
            _tag = tag;
            _item = item;
        }

        public static ToggleArrowAction NewAdd(int item)
        {
            return new ToggleArrowAction(0, item);
        }

        public bool IsAdd => Tag == 0;

        public static ToggleArrowAction NewRemove(int item)
        {
            return new ToggleArrowAction(1, item);
        }

        public bool IsRemove => Tag == 1;

        public int Item => _item;

        public int Tag => _tag;

        public override string ToString()
        {
            return (IsAdd ? "Add " : "Remove ") + _item;
        }

        public int CompareTo(ToggleArrowAction obj)
        {
            // Every Add sorts before every Remove, and actions with the same tag are ordered by
            // item.
            if (_tag == obj._tag)
            {
                // Two comparisons give -1, 0 or 1 instead of subtracting items, so int.MaxValue
                // compared with -1 cannot overflow to a negative result.
                return (_item > obj._item ? 1 : 0) - (_item < obj._item ? 1 : 0);
            }
            return _tag - obj._tag;
        }

        public int CompareTo(object obj)
        {
            // Unboxing throws for a null object or a value of another type.
            return CompareTo((ToggleArrowAction)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            return CompareTo((ToggleArrowAction)obj);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = _tag;
            // The tag is shifted and mixed with the item and a fixed constant. For NewRemove(7),
            // 64 + 0 = 64 and -1640531527 + 7 + 64 = -1640531456.
            return -1640531527 + (_item + ((hash << 6) + (hash >> 2)));
        }

        public override int GetHashCode()
        {
            return GetHashCode(null);
        }

        public bool Equals(ToggleArrowAction obj, IEqualityComparer comp)
        {
            return Equals(obj);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is ToggleArrowAction other && Equals(other, comp);
        }

        public bool Equals(ToggleArrowAction obj)
        {
            return _tag == obj._tag && _item == obj._item;
        }

        public override bool Equals(object obj)
        {
            return obj is ToggleArrowAction other && Equals(other);
        }
    }

    [Serializable]
    public readonly struct ActivityContingencyState : IEquatable<ActivityContingencyState>, IStructuralEquatable, IComparable<ActivityContingencyState>, IComparable, IStructuralComparable
    {
        public bool hasIrregularStartArrow { get; }

        public bool hasActiveIrregularStartArrow { get; }

        public bool hasIrregularRemStartArrow { get; }

        public bool hasActiveIrregularRemStartArrow { get; }

        /// <summary>
        /// Each flag is stored exactly as passed, and a default value has all four flags false.
        /// </summary>
        public ActivityContingencyState(bool hasIrregularStartArrow, bool hasActiveIrregularStartArrow, bool hasIrregularRemStartArrow, bool hasActiveIrregularRemStartArrow)
        {
            this.hasIrregularStartArrow = hasIrregularStartArrow;
            this.hasActiveIrregularStartArrow = hasActiveIrregularStartArrow;
            this.hasIrregularRemStartArrow = hasIrregularRemStartArrow;
            this.hasActiveIrregularRemStartArrow = hasActiveIrregularRemStartArrow;
        }

        private static string Format(bool value)
        {
            return value ? "true" : "false";
        }

        public override string ToString()
        {
            // The text spans four lines, one per flag, with the lines joined by
            // Environment.NewLine.
            return "{ hasIrregularStartArrow = " + Format(hasIrregularStartArrow) + Environment.NewLine
                + "  hasActiveIrregularStartArrow = " + Format(hasActiveIrregularStartArrow) + Environment.NewLine
                + "  hasIrregularRemStartArrow = " + Format(hasIrregularRemStartArrow) + Environment.NewLine
                + "  hasActiveIrregularRemStartArrow = " + Format(hasActiveIrregularRemStartArrow) + " }";
        }

        private static int Compare(bool left, bool right)
        {
            // Maps false to 0 and true to 1, so the difference is -1, 0 or 1, and false sorts
            // before true.
            return (left ? 1 : 0) - (right ? 1 : 0);
        }

        /// <summary>
        /// The order is lexicographic over the flags in declaration order. (true,false,false,false)
        /// sorts after (false,true,true,true) because the first flag alone decides.
        /// </summary>
        public int CompareTo(ActivityContingencyState obj)
        {
            int result = Compare(hasIrregularStartArrow, obj.hasIrregularStartArrow);
            if (result != 0)
            {
                return result;
            }
            result = Compare(hasActiveIrregularStartArrow, obj.hasActiveIrregularStartArrow);
            if (result != 0)
            {
                return result;
            }
            result = Compare(hasIrregularRemStartArrow, obj.hasIrregularRemStartArrow);
            if (result != 0)
            {
                return result;
            }
            return Compare(hasActiveIrregularRemStartArrow, obj.hasActiveIrregularRemStartArrow);
        }

        public int CompareTo(object obj)
        {
            return CompareTo((ActivityContingencyState)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            return CompareTo((ActivityContingencyState)obj);
        }

        private static int Combine(int hash, bool value)
        {
            // One mixing step over the running hash. From 0 with a true flag it gives -1640531527
            // + 1 = -1640531526.
            return -1640531527 + ((value ? 1 : 0) + ((hash << 6) + (hash >> 2)));
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // The flags are folded from a seed of 0 in reverse declaration order. Each step shifts
            // in the previous hash, so swapping two flag values usually changes the result.
            int hash = 0;
            hash = Combine(hash, hasActiveIrregularRemStartArrow);
            hash = Combine(hash, hasIrregularRemStartArrow);
            hash = Combine(hash, hasActiveIrregularStartArrow);
            hash = Combine(hash, hasIrregularStartArrow);
            return hash;
        }

        public override int GetHashCode()
        {
            return GetHashCode(null);
        }

        public bool Equals(ActivityContingencyState obj, IEqualityComparer comp)
        {
            return Equals(obj);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is ActivityContingencyState other && Equals(other, comp);
        }

        public bool Equals(ActivityContingencyState obj)
        {
            // This checks the same four fields that CompareTo examines, so Equals is true exactly
            // when CompareTo returns 0.
            return hasIrregularStartArrow == obj.hasIrregularStartArrow
                && hasActiveIrregularStartArrow == obj.hasActiveIrregularStartArrow
                && hasIrregularRemStartArrow == obj.hasIrregularRemStartArrow
                && hasActiveIrregularRemStartArrow == obj.hasActiveIrregularRemStartArrow;
        }

        public override bool Equals(object obj)
        {
            return obj is ActivityContingencyState other && Equals(other);
        }
    }

    [Serializable]
    public readonly partial struct FoundXBounds : IEquatable<FoundXBounds>, IStructuralEquatable
    {
        /// <summary>
        /// The two intervals are internal readonly fields, so code in the same assembly reads them
        /// directly, and they are fixed once the struct is built.
        /// </summary>
        internal readonly IntCoordinateInterval _firstBounds;
        internal readonly IntCoordinateInterval _secondBounds;
    }
}
