/*
 * Gives the Gantt module its filter, sort and grouping helpers. Two predicates over
 * ActivityOrWbsNode select rows by activity id; one of them also requires a matching WBS node. An
 * identity function maps a row index to an offset. A copy-on-write set wrapper backs a nine-case
 * enumeration of built-in activity filters, which compares and hashes by its integer tag. A record
 * holds the sort field and direction, WBS grouping, filtering switches and the set of active
 * built-in filters. The predicates and the offset mapping are F# function objects, so callers run
 * them through Invoke.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using Da.Shared;
namespace Da;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class Gantt
{
    /// <summary>
    /// Predicate closing over an activity id and a WBS node id, for searching a list of
    /// ActivityOrWbsNode entries for one activity placed under one specific node.
    /// </summary>
    [Serializable]
    internal sealed class MatchesActivityInWbsNode : FSharpFunc<ActivityOrWbsNode, bool>
    {
        /// <summary>
        /// Activity id to look for; it is fixed at construction and read on every Invoke.
        /// </summary>
        public int actId;

        /// <summary>
        /// WBS node id the matching entry must carry as well as the activity id.
        /// </summary>
        public int currentWbsNode;

        [DebuggerNonUserCode]
        internal MatchesActivityInWbsNode(int actId, int currentWbsNode)
        {
            this.actId = actId;
            this.currentWbsNode = currentWbsNode;
        }

        public override bool Invoke(ActivityOrWbsNode wbsNodeOrAct)
        {
            // An entry whose _actId is int.MinValue never matches, even when actId is itself
            // int.MinValue. With actId 7 and currentWbsNode 3, an entry (7, 3) gives true, while
            // (7, 4) and (9, 3) give false.
            if (wbsNodeOrAct._actId != int.MinValue && wbsNodeOrAct._actId == actId)
            {
                return wbsNodeOrAct._wbsNode == currentWbsNode;
            }
            return false;
        }
    }

    /// <summary>
    /// Predicate that matches any entry carrying the captured activity id, whatever WBS node it
    /// sits under.
    /// </summary>
    [Serializable]
    internal sealed class MatchesActivity : FSharpFunc<ActivityOrWbsNode, bool>
    {
        public int actId;

        [DebuggerNonUserCode]
        internal MatchesActivity(int actId)
        {
            this.actId = actId;
        }

        public override bool Invoke(ActivityOrWbsNode wbsNodeOrAct)
        {
            // The int.MinValue check comes first, so an entry with no activity id is rejected
            // before the comparison. For actId 7, entries (7, 3) and (7, 4) both match.
            if (wbsNodeOrAct._actId != int.MinValue)
            {
                return wbsNodeOrAct._actId == actId;
            }
            return false;
        }
    }

    /// <summary>
    /// Function object mapping a row index to an offset. The factor is 1, so the offset equals the
    /// index.
    /// </summary>
    [Serializable]
    internal sealed class RowIndexToOffset : FSharpFunc<int, int>
    {
        /// <summary>
        /// The object has no captured state, so one shared instance serves every caller.
        /// </summary>
        internal static readonly RowIndexToOffset Instance = new RowIndexToOffset();

        [DebuggerNonUserCode]
        internal RowIndexToOffset()
        {
        }

        public override int Invoke(int rowIdx)
        {
            // Row 5 gives offset 5 and row 0 gives 0. A negative index passes through unchanged.
            return rowIdx * 1;
        }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class ReadOnlyHashSet<a> : IEquatable<ReadOnlyHashSet<a>>, IEnumerable<a>, IEnumerable
    {
        /// <summary>
        /// Backing set for every query and enumeration. Add and Remove never modify it; they build
        /// a new set instead.
        /// </summary>
        internal HashSet<a> inner;

        /// <summary>
        /// Returns the backing set itself, not a copy, so internal code that holds it sees exactly
        /// the elements this wrapper reports.
        /// </summary>
        internal HashSet<a> Inner => inner;

        /// <summary>
        /// Copies the current elements into a fresh HashSet, adds the item there and wraps the
        /// result, so this instance keeps its contents. Adding an item that is already present
        /// still returns a new wrapper with equal contents.
        /// </summary>
        public ReadOnlyHashSet<a> Add(a item)
        {
            HashSet<a> hashSet = new HashSet<a>(inner);
            bool flag = hashSet.Add(item);
            return new ReadOnlyHashSet<a>(hashSet);
        }

        /// <summary>
        /// Works like Add, copying and then removing from the copy. Removing an absent item returns
        /// a new wrapper equal to this one.
        /// </summary>
        public ReadOnlyHashSet<a> Remove(a item)
        {
            HashSet<a> hashSet = new HashSet<a>(inner);
            bool flag = hashSet.Remove(item);
            return new ReadOnlyHashSet<a>(hashSet);
        }

        public bool Contains(a item)
        {
            return inner.Contains(item);
        }

        public int Count => inner.Count;

        /// <summary>
        /// Only a non-null ReadOnlyHashSet of the same element type can be equal. Null or any other
        /// object gives false before the typed comparison runs.
        /// </summary>
        public override bool Equals(object? other)
        {
            if (other is ReadOnlyHashSet<a> readOnlyHashSet) {
                return ((IEquatable<ReadOnlyHashSet<a>>)this).Equals(readOnlyHashSet);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Throws on every call, so an instance cannot serve as a key in a Dictionary or a
            // HashSet, and nothing may depend on its hash value.
            throw new Exception("don't use hash code");
        }

        /// <summary>
        /// Both enumerators walk the backing set directly, so the order is whatever the HashSet
        /// yields.
        /// </summary>
        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (IEnumerator)inner.GetEnumerator();
        }

        IEnumerator<a> IEnumerable<a>.GetEnumerator()
        {
            return (IEnumerator<a>)inner.GetEnumerator();
        }

        /// <summary>
        /// Set equality: with equal counts, if every element of this set is found in the other, the
        /// two hold the same elements. The other set must be non-null, because its inner field is
        /// read directly.
        /// </summary>
        bool IEquatable<ReadOnlyHashSet<a>>.Equals(ReadOnlyHashSet<a> other)
        {
            HashSet<a> otherInner = other.inner;
            // A count mismatch short-circuits. For example, {1, 2} against {1, 2, 3} returns false
            // with no lookups.
            if (inner.Count != otherInner.Count)
            {
                return false;
            }
            bool flag = true;
            using (HashSet<a>.Enumerator enumerator = inner.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    a current = enumerator.Current;
                    // Each element is checked against the other set's own Contains. A single miss,
                    // such as {1, 2} against {1, 3}, turns the result false, though the loop still
                    // finishes.
                    if (otherInner.Contains(current))
                    {
                    }
                    else
                    {
                        flag = false;
                    }
                }
            }
            return flag;
        }
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [RequireQualifiedAccess]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed partial class BuiltInActivityFilter : IEquatable<BuiltInActivityFilter>, System.Collections.IStructuralEquatable, IComparable<BuiltInActivityFilter>, IComparable, System.Collections.IStructuralComparable
    {
        /// <summary>
        /// Case number from 0 to 8. Equality, ordering, hashing and every Is* property read only
        /// this value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        /// <summary>
        /// Each of the nine cases has exactly one shared instance, created once and handed out by
        /// the matching static property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly BuiltInActivityFilter _unique_DrivingPath = new BuiltInActivityFilter(0);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly BuiltInActivityFilter _unique_DrivingPathFromPeriod = new BuiltInActivityFilter(1);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly BuiltInActivityFilter _unique_DrivingPathFromAllPeriods = new BuiltInActivityFilter(2);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly BuiltInActivityFilter _unique_Critical = new BuiltInActivityFilter(3);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly BuiltInActivityFilter _unique_NearCritical = new BuiltInActivityFilter(4);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly BuiltInActivityFilter _unique_NonCritical = new BuiltInActivityFilter(5);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly BuiltInActivityFilter _unique_Unstarted = new BuiltInActivityFilter(6);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly BuiltInActivityFilter _unique_InProgress = new BuiltInActivityFilter(7);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly BuiltInActivityFilter _unique_Complete = new BuiltInActivityFilter(8);

        /// <summary>
        /// The constructor is internal, so outside code reaches values only through the nine static
        /// properties. Equality still goes by tag, not by reference.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(BuiltInActivityFilter))]
        [DebuggerNonUserCode]
        internal BuiltInActivityFilter(int _tag)
        {
            this._tag = _tag;
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static BuiltInActivityFilter DrivingPath
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerNonUserCode]
            get
            {
                return _unique_DrivingPath;
            }
        }

        /// <summary>
        /// Each Is* property tests Tag against its own case number, from DrivingPath at 0 through
        /// Complete at 8.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsDrivingPath
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 0;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static BuiltInActivityFilter DrivingPathFromPeriod
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerNonUserCode]
            get
            {
                return _unique_DrivingPathFromPeriod;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsDrivingPathFromPeriod
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 1;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static BuiltInActivityFilter DrivingPathFromAllPeriods
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            [DebuggerNonUserCode]
            get
            {
                return _unique_DrivingPathFromAllPeriods;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsDrivingPathFromAllPeriods
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 2;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static BuiltInActivityFilter Critical
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            [DebuggerNonUserCode]
            get
            {
                return _unique_Critical;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsCritical
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 3;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static BuiltInActivityFilter NearCritical
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            [DebuggerNonUserCode]
            get
            {
                return _unique_NearCritical;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsNearCritical
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 4;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static BuiltInActivityFilter NonCritical
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            [DebuggerNonUserCode]
            get
            {
                return _unique_NonCritical;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsNonCritical
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 5;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static BuiltInActivityFilter Unstarted
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
            [DebuggerNonUserCode]
            get
            {
                return _unique_Unstarted;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsUnstarted
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 6;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static BuiltInActivityFilter InProgress
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
            [DebuggerNonUserCode]
            get
            {
                return _unique_InProgress;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsInProgress
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 7;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static BuiltInActivityFilter Complete
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 8)]
            [DebuggerNonUserCode]
            get
            {
                return _unique_Complete;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsComplete
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 8;
            }
        }

        /// <summary>
        /// The raw case number, matching the index in each case property's CompilationMapping
        /// attribute.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            [DebuggerNonUserCode]
            get
            {
                return _tag;
            }
        }

        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            // Text shown by the debugger, produced by F# structured printing (%A), which renders
            // the union case by name.
            return ExtraTopLevelOperators.PrintFormatToString((PrintfFormat<FSharpFunc<BuiltInActivityFilter, string>, Unit, string, string>)new PrintfFormat<FSharpFunc<BuiltInActivityFilter, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        public override string ToString()
        {
            // The same %A formatting as the debugger view, so printing a filter yields its case
            // name.
            return ExtraTopLevelOperators.PrintFormatToString((PrintfFormat<FSharpFunc<BuiltInActivityFilter, string>, Unit, string, string>)new PrintfFormat<FSharpFunc<BuiltInActivityFilter, string>, Unit, string, string, BuiltInActivityFilter>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders by case number, so the order follows declaration order. A null argument sorts
        /// before any case, and two nulls compare equal.
        /// </summary>
        public int CompareTo(BuiltInActivityFilter obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int tag = _tag;
                    int tag2 = obj._tag;
                    if (tag == tag2)
                    {
                        return 0;
                    }
                    // The result is the signed tag difference, not just -1, 0 or 1. Critical (3)
                    // against Complete (8) gives -5.
                    return tag - tag2;
                }
                return 1;
            }
            if (obj != null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Casts the argument first, so passing a non-BuiltInActivityFilter object throws
        /// InvalidCastException instead of returning a result.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((BuiltInActivityFilter)obj);
        }

        /// <summary>
        /// The comparer argument is ignored. Ordering is the same tag difference as the typed
        /// CompareTo, with the same handling of null.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            BuiltInActivityFilter builtInActivityFilter = (BuiltInActivityFilter)obj;
            if (this != null)
            {
                if ((BuiltInActivityFilter)obj != null)
                {
                    int tag = _tag;
                    int tag2 = builtInActivityFilter._tag;
                    if (tag == tag2)
                    {
                        return 0;
                    }
                    return tag - tag2;
                }
                return 1;
            }
            if ((BuiltInActivityFilter)obj != null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// The hash is the tag itself, so equal cases hash equally and the nine cases get distinct
        /// values 0 to 8.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                return _tag;
            }
            return 0;
        }

        /// <summary>
        /// Routes through F#'s generic equality comparer, which gives the same tag-valued hash.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Equality by tag. The comparer is not consulted, and a null argument is unequal to any
        /// instance.
        /// </summary>
        public bool Equals(BuiltInActivityFilter obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int tag = _tag;
                    int tag2 = obj._tag;
                    return tag == tag2;
                }
                return false;
            }
            return obj == null;
        }

        /// <summary>
        /// An object that is not a BuiltInActivityFilter, including null, gives false. Otherwise
        /// the check uses the same tag comparison.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            BuiltInActivityFilter builtInActivityFilter = this;
            if (obj is BuiltInActivityFilter obj2)
            {
                return builtInActivityFilter.Equals(obj2, comp);
            }
            return false;
        }

        public bool Equals(BuiltInActivityFilter obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int tag = _tag;
                    int tag2 = obj._tag;
                    return tag == tag2;
                }
                return false;
            }
            return obj == null;
        }

        /// <summary>
        /// Matches the typed Equals, so object-based and typed equality always agree.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            if (obj is BuiltInActivityFilter obj2)
            {
                return Equals(obj2);
            }
            return false;
        }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class FilterGroupSortOptions : IEquatable<FilterGroupSortOptions>, IStructuralEquatable
    {
        /// <summary>
        /// Backing fields for the six record members. They are assigned only in the constructor and
        /// exposed through read-only properties, so an instance does not change after construction.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Da.Shared.ActivitySortField _sortField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool _sortAscending;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool _groupByWbs;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool _enableFiltering;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool _mustMatchAllFilters;

        /// <summary>
        /// Holds the chosen built-in filters as a set, so each case appears at most once. Changing
        /// the selection means building a new set and a new options record.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ReadOnlyHashSet<BuiltInActivityFilter> _activeFilters;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Da.Shared.ActivitySortField sortField
        {
            [DebuggerNonUserCode]
            get
            {
                return _sortField;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public bool sortAscending
        {
            [DebuggerNonUserCode]
            get
            {
                return _sortAscending;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public bool groupByWbs
        {
            [DebuggerNonUserCode]
            get
            {
                return _groupByWbs;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public bool enableFiltering
        {
            [DebuggerNonUserCode]
            get
            {
                return _enableFiltering;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public bool mustMatchAllFilters
        {
            [DebuggerNonUserCode]
            get
            {
                return _mustMatchAllFilters;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public ReadOnlyHashSet<BuiltInActivityFilter> activeFilters
        {
            [DebuggerNonUserCode]
            get
            {
                return _activeFilters;
            }
        }

        /// <summary>
        /// Takes all six values positionally, in the order of the CompilationMapping field indexes
        /// 0 through 5.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(FilterGroupSortOptions))]
        public FilterGroupSortOptions(Da.Shared.ActivitySortField sortField, bool sortAscending, bool groupByWbs, bool enableFiltering, bool mustMatchAllFilters, ReadOnlyHashSet<BuiltInActivityFilter> activeFilters)
        {
            _sortField = sortField;
            _sortAscending = sortAscending;
            _groupByWbs = groupByWbs;
            _enableFiltering = enableFiltering;
            _mustMatchAllFilters = mustMatchAllFilters;
            _activeFilters = activeFilters;
        }

        /// <summary>
        /// Formats the record with F# %A, printing each field name with its value.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString((PrintfFormat<FSharpFunc<FilterGroupSortOptions, string>, Unit, string, string>)new PrintfFormat<FSharpFunc<FilterGroupSortOptions, string>, Unit, string, string, FilterGroupSortOptions>("%+A")).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null) {
                // The fields are folded in reverse declaration order, from activeFilters down to
                // sortField. Each step adds a constant, the field's hash, and the running value
                // shifted left by 6 and right by 2. Booleans contribute 1 or 0, and sortField
                // supplies its own comparer-based hash.
                int num = 0;
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _activeFilters) + ((num << 6) + (num >> 2)));
                num = -1640531527 + ((_mustMatchAllFilters ? 1 : 0) + ((num << 6) + (num >> 2)));
                num = -1640531527 + ((_enableFiltering ? 1 : 0) + ((num << 6) + (num >> 2)));
                num = -1640531527 + ((_groupByWbs ? 1 : 0) + ((num << 6) + (num >> 2)));
                num = -1640531527 + ((_sortAscending ? 1 : 0) + ((num << 6) + (num >> 2)));
                return -1640531527 + (_sortField.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            }
            return 0;
        }

        /// <summary>
        /// Uses F#'s generic equality comparer for the activeFilters and sortField parts, as in the
        /// comparer overload.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
    }
}
