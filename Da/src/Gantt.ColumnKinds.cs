/*
 * Implements F#-style tagged unions for Gantt column kinds and row data, each exposing an integer
 * Tag that drives equality, hashing and ordering. The column-kind structs are built only through
 * static case properties and are compared, hashed and matched by tag alone. GanttRowData is an
 * abstract base with an ActivityRow case (tag 0) and a WbsRow case (tag 1). It orders first by tag
 * and then by the case's fields. ToString and the debugger display both format values through F#'s
 * %A printer.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Da;

public static partial class Gantt
{
    public readonly partial struct ActivityColumnKind : IEquatable<ActivityColumnKind>, IStructuralEquatable, IComparable<ActivityColumnKind>, IComparable, IStructuralComparable
    {
        public bool IsTotalFinishFloat => Tag == 8;

        /// <summary>
        /// Each static case property builds a new value from its tag, so two values of the same
        /// case are equal by tag rather than by instance.
        /// </summary>
        public static ActivityColumnKind TotalFloat => new ActivityColumnKind(9);

        public bool IsTotalFloat => Tag == 9;

        public static ActivityColumnKind OnLongestPath => new ActivityColumnKind(10);

        public bool IsOnLongestPath => Tag == 10;

        public static ActivityColumnKind Navigation => new ActivityColumnKind(11);

        public bool IsNavigation => Tag == 11;

        /// <summary>
        /// Internal, so code outside the assembly can only obtain values through the static case
        /// properties.
        /// </summary>
        internal ActivityColumnKind(int _tag)
        {
            this._tag = _tag;
        }

        public int Tag => _tag;

        internal object __DebugDisplay() =>
            ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ActivityColumnKind, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);

        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ActivityColumnKind, string>, Unit, string, string, ActivityColumnKind>("%+A")).Invoke(this);

        /// <summary>
        /// Orders by tag difference: TotalFloat (9) against Navigation (11) gives -2, so TotalFloat
        /// sorts first.
        /// </summary>
        public int CompareTo(ActivityColumnKind obj) => _tag - obj._tag;

        /// <summary>
        /// Unboxing a null or an object of another type throws rather than returning a result.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((ActivityColumnKind)obj);

        /// <summary>
        /// The comparer argument goes unused because only the tags are compared.
        /// </summary>
        public int CompareTo(object obj, IComparer comp) => _tag - ((ActivityColumnKind)obj)._tag;

        /// <summary>
        /// The hash is the tag itself, so each case hashes to its own tag value.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) => _tag;

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(ActivityColumnKind obj, IEqualityComparer comp) => _tag == obj._tag;

        /// <summary>
        /// Returns false for null or for any object that is not an ActivityColumnKind, instead of
        /// throwing.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is ActivityColumnKind other && Equals(other, comp);

        public bool Equals(ActivityColumnKind obj) => _tag == obj._tag;

        public override bool Equals(object obj) =>
            obj is ActivityColumnKind other && Equals(other);
    }

    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public readonly struct RelationshipColumnKind : IEquatable<RelationshipColumnKind>, IStructuralEquatable, IComparable<RelationshipColumnKind>, IComparable, IStructuralComparable
    {
        internal readonly int _tag;

        public static RelationshipColumnKind RelType => new RelationshipColumnKind(0);

        public bool IsRelType => Tag == 0;

        public static RelationshipColumnKind Lag => new RelationshipColumnKind(1);

        public bool IsLag => Tag == 1;

        /// <summary>
        /// The case named IsDriving gives a tester named IsIsDriving because every tester prefixes
        /// Is to the case name.
        /// </summary>
        public static RelationshipColumnKind IsDriving => new RelationshipColumnKind(2);

        public bool IsIsDriving => Tag == 2;

        internal RelationshipColumnKind(int _tag)
        {
            this._tag = _tag;
        }

        public int Tag => _tag;

        /// <summary>
        /// The DebuggerDisplay attribute on this type calls this method, and the nq option drops
        /// the quotes around the text.
        /// </summary>
        internal object __DebugDisplay() =>
            ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<RelationshipColumnKind, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);

        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<RelationshipColumnKind, string>, Unit, string, string, RelationshipColumnKind>("%+A")).Invoke(this);

        public int CompareTo(RelationshipColumnKind obj) => _tag - obj._tag;

        public int CompareTo(object obj) => CompareTo((RelationshipColumnKind)obj);

        public int CompareTo(object obj, IComparer comp) => _tag - ((RelationshipColumnKind)obj)._tag;

        public int GetHashCode(IEqualityComparer comp) => _tag;

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(RelationshipColumnKind obj, IEqualityComparer comp) => _tag == obj._tag;

        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is RelationshipColumnKind other && Equals(other, comp);

        public bool Equals(RelationshipColumnKind obj) => _tag == obj._tag;

        public override bool Equals(object obj) =>
            obj is RelationshipColumnKind other && Equals(other);
    }

    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public abstract partial class GanttRowData : IEquatable<GanttRowData>, IStructuralEquatable, IComparable<GanttRowData>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Added at each hash-mixing step in GetHashCode.
        /// </summary>
        private const int HashSeed = -1640531527;

        /// <summary>
        /// Internal, so only types in this assembly can derive cases from this base.
        /// </summary>
        internal GanttRowData()
        {
        }

        public static GanttRowData NewActivityRow(int item1, FSharpValueOption<int> item2) =>
            new ActivityRow(item1, item2);

        public bool IsActivityRow => this is ActivityRow;

        public static GanttRowData NewWbsRow(int item) => new WbsRow(item);

        public bool IsWbsRow => this is WbsRow;

        /// <summary>
        /// Any instance that is not a WbsRow reports tag 0, the ActivityRow case.
        /// </summary>
        public int Tag => this is WbsRow ? 1 : 0;

        internal object __DebugDisplay() =>
            ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<GanttRowData, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);

        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<GanttRowData, string>, Unit, string, string, GanttRowData>("%+A")).Invoke(this);

        public int CompareTo(GanttRowData obj) => Compare(obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo((GanttRowData)obj);

        public int CompareTo(object obj, IComparer comp) => Compare((GanttRowData)obj, comp);

        private int Compare(GanttRowData other, IComparer comp)
        {
            // A null argument sorts before any row, so this row compares greater.
            if (other is null)
            {
                return 1;
            }

            int tag = Tag;
            int otherTag = other.Tag;
            if (tag != otherTag)
            {
                // Cases of different kinds order by tag: an ActivityRow against a WbsRow gives 0 -
                // 1 = -1, so activity rows sort before WBS rows.
                return tag - otherTag;
            }

            if (this is ActivityRow activity)
            {
                var otherActivity = (ActivityRow)other;
                // Activity rows order by item1 first and consult item2 only when the item1 values
                // tie.
                int result = activity.item1.CompareTo(otherActivity.item1);
                if (result != 0)
                {
                    return result;
                }
                // item2 is an F# value option, and it is compared structurally with the supplied
                // comparer.
                return activity.item2.CompareTo((object)otherActivity.item2, comp);
            }

            // The tags matched above, so both operands are WbsRow here and the casts succeed.
            return ((WbsRow)this).item.CompareTo(((WbsRow)other).item);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            unchecked
            {
                int hash;
                if (this is ActivityRow activity)
                {
                    hash = 0;
                    // Starting from 0, the first shift-and-add step contributes nothing, so hash
                    // becomes HashSeed plus item2's hash before item1 is mixed in.
                    hash = HashSeed + (activity.item2.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                    hash = HashSeed + (activity.item1 + ((hash << 6) + (hash >> 2)));
                    return hash;
                }

                hash = 1;
                // Starting from 1, the shift term is (1<<6)+(1>>2) = 64, so item 5 hashes to
                // -1640531527 + 69.
                hash = HashSeed + (((WbsRow)this).item + ((hash << 6) + (hash >> 2)));
                return hash;
            }
        }

        /// <summary>
        /// Sealed so the case classes cannot replace this structural hash with one that disagrees
        /// with Equals.
        /// </summary>
        public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(GanttRowData obj, IEqualityComparer comp)
        {
            // Checking the tag first ensures that the casts below always match the actual case.
            if (obj is null || Tag != obj.Tag)
            {
                return false;
            }

            if (this is ActivityRow activity)
            {
                var otherActivity = (ActivityRow)obj;
                // Both fields must match, and item2 is compared with the supplied equality
                // comparer.
                return activity.item1 == otherActivity.item1
                    && activity.item2.Equals((object)otherActivity.item2, comp);
            }

            return ((WbsRow)this).item == ((WbsRow)obj).item;
        }

        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is GanttRowData other && Equals(other, comp);
    }
}
