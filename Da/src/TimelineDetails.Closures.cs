/*
 * Supplies small function objects and value types used while timeline nodes are built. Most hold a
 * base date and turn an integer minute offset into a DateTime by adding it, and some then render
 * that date as text through Helpers.getNiceDateTimeString. Others look up a calendar name by
 * index, project a visual structure onto its activity geometry, order (id, impacts) pairs by
 * score, or build curried string formatters. The structure-change pairs work together: one maps
 * each child node to a (added activities, removed activities, added relationships, removed
 * relationships) tuple and the other sums two such tuples, so a fold or reduce gives totals for a
 * group of children.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Da.Shared;
namespace Da;

/// <summary>
/// a collection of functions that are used to build the hierarchical nodes for the timeline view
/// </summary>
public static partial class TimelineDetails
{
    public sealed partial class CalendarAssigmentRevisedRootNodeDataContext : IEquatable<CalendarAssigmentRevisedRootNodeDataContext>, System.Collections.IStructuralEquatable
    {
        /// <summary>
        /// Comparer-based equality. activityView goes through the F# generic comparer passed in, while beforeCalendarName
        /// and afterCalendarName are compared as ordinal strings, so two nulls match and case differences do not.
        /// </summary>
        public bool Equals(CalendarAssigmentRevisedRootNodeDataContext obj, System.Collections.IEqualityComparer comp) => 
            this == null ? 
            obj == null : 
            obj != null && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<object>(comp, this.activityView, obj.activityView) && System.String.Equals(this.beforeCalendarName, obj.beforeCalendarName) && System.String.Equals(this.afterCalendarName, obj.afterCalendarName)

        ;

        /// <summary>
        /// Type-checked entry for structural comparers: null or any other type fails the pattern
        /// and gives false, otherwise the same comparer is passed on to the typed overload above.
        /// </summary>
        public bool Equals(Object obj, System.Collections.IEqualityComparer comp) => 
            obj is CalendarAssigmentRevisedRootNodeDataContext other && this.Equals(other, comp);
        

        /// <summary>
        /// Unlike the comparer overload, activityView is compared with F# equivalence-relation semantics,
        /// under which a floating-point NaN equals itself. The two overloads can therefore disagree
        /// when activityView holds NaN.
        /// </summary>
        public bool Equals(CalendarAssigmentRevisedRootNodeDataContext obj) => 
            this == null ? 
            obj == null : 
            obj != null && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<object>(this.activityView, obj.activityView) && System.String.Equals(this.beforeCalendarName, obj.beforeCalendarName) && System.String.Equals(this.afterCalendarName, obj.afterCalendarName)

        ;

        /// <summary>
        /// Routes through the typed overload, so values equal here must also hash alike on activityView, beforeCalendarName
        /// and afterCalendarName.
        /// </summary>
        public override sealed bool Equals(Object obj) => 
            obj is CalendarAssigmentRevisedRootNodeDataContext other && this.Equals(other);
        
    }
    /// <summary>
    /// Two-case value whose whole state is _tag: 0 for Addition and 1 for Removal. Because
    /// default(DiffType) has tag 0, an uninitialised value equals Addition.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 1, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
    internal struct DiffType : IEquatable<DiffType>, System.Collections.IStructuralEquatable, System.IComparable<DiffType>, System.IComparable, System.Collections.IStructuralComparable
    {
        /// <summary>
        /// Sole field, read by every equality, ordering and hash member below; the constructor does
        /// not limit it to 0 or 1, and any other value is compared by its raw integer.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int _tag;

        /// <summary>
        /// Builds a new value on each read; fresh instances still equal each other because equality
        /// looks only at the tag.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static DiffType Addition
        {
            [System.Diagnostics.DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get
            {
                return new DiffType(0);
            }
        }
        /// <summary>
        /// True only for tag 0, which includes a default-initialised value.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IsAddition
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this._tag == 0;
            }
        }

        /// <summary>
        /// Case with tag 1, built fresh on each read like Addition.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static DiffType Removal
        {
            [System.Diagnostics.DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get
            {
                return new DiffType(1);
            }
        }
        /// <summary>
        /// True only for tag 1.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IsRemoval
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this._tag == 1;
            }
        }

        /// <summary>
        /// The DynamicDependency attribute keeps DiffType's fields and properties when the assembly
        /// is trimmed, so members reached only by reflection stay available.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DiffType))]
        [System.Diagnostics.DebuggerNonUserCode]
        internal DiffType(int _tag)
        {
            this._tag = _tag;
        }
        /// <summary>
        /// Exposes the raw case number, 0 or 1 for the two named cases.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int Tag
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this._tag;
            }
        }

        /// <summary>
        /// Called through the DebuggerDisplay attribute on the struct; "%+0.8A" gives the
        /// structured F# rendering of the value for the debugger.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.Runtime.CompilerServices.SpecialName]
        internal object __DebugDisplay()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DiffType, string>>(new PrintfFormat<FSharpFunc<DiffType, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        }
        /// <summary>
        /// "%+A" prints the value in structured F# form, showing the case rather than the raw tag
        /// number.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DiffType, string>>(new PrintfFormat<FSharpFunc<DiffType, string>, Unit, string, string, DiffType>("%+A")).Invoke(this);
        }
        /// <summary>
        /// Orders by tag, so Addition sorts before Removal: Addition.CompareTo(Removal) gives 0 - 1
        /// = -1 and the reverse gives 1. With tags limited to 0 and 1 the subtraction cannot
        /// overflow.
        /// </summary>
        public int CompareTo(DiffType obj)
        {
            int thisTag = this._tag;
            int otherTag = obj._tag;
            if (thisTag == otherTag)
            {
                return 0;
            }
            return thisTag - otherTag;
        }
        /// <summary>
        /// The unboxing cast throws InvalidCastException for a boxed value of another type and
        /// NullReferenceException for null instead of returning a sign.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((DiffType)obj);
        }
        /// <summary>
        /// The comparer is ignored; the result matches the typed CompareTo for the same two tags.
        /// </summary>
        public int CompareTo(object obj, System.Collections.IComparer comp)
        {
            DiffType diffType = (DiffType)obj;
            int thisTag = this._tag;
            int otherTag = diffType._tag;
            if (thisTag == otherTag)
            {
                return 0;
            }
            return thisTag - otherTag;
        }
        /// <summary>
        /// The hash is the tag itself, 0 for Addition and 1 for Removal, which keeps it consistent
        /// with tag-only equality.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp)
        {
            return this._tag;
        }
        /// <summary>
        /// Delegates to the comparer overload, which ignores the comparer and returns the tag.
        /// </summary>
        public override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// The comparer argument is not used; two values are equal exactly when their tags match.
        /// </summary>
        internal bool Equals(DiffType obj, System.Collections.IEqualityComparer comp)
        {
            int thisTag = this._tag;
            int otherTag = obj._tag;
            return thisTag == otherTag;
        }
        /// <summary>
        /// Null or a boxed value of another type fails the pattern and yields false, not an
        /// exception.
        /// </summary>
        public bool Equals(object obj, System.Collections.IEqualityComparer comp)
        {
            if (obj is DiffType diffType)
            {
                return this.Equals(diffType, comp);
            }
            return false;
        }
        /// <summary>
        /// Same tag-only test as the comparer overload, so both overloads always agree.
        /// </summary>
        public bool Equals(DiffType obj)
        {
            int thisTag = this._tag;
            int otherTag = obj._tag;
            return thisTag == otherTag;
        }
        /// <summary>
        /// Boxed entry point; it behaves like the overload taking a comparer.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is DiffType diffType)
            {
                return this.Equals(diffType);
            }
            return false;
        }

    }
    /// <summary>
    /// Turns a minute offset into a DateTime relative to the captured base: with a base of 08:00,
    /// an input of 90 gives 09:30, and a negative input moves earlier. AddMinutes throws
    /// ArgumentOutOfRangeException if the result falls outside the DateTime range.
    /// </summary>
    [Serializable]
    internal sealed class RealTimeToDate1 : FSharpFunc<int, DateTime>
    {
        /// <summary>
        /// Set by the constructor and read on every Invoke as the zero point for offsets.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public DateTime baseDateTime;
        [System.Diagnostics.DebuggerNonUserCode]
        internal RealTimeToDate1(DateTime baseDateTime)
        {
            this.baseDateTime = baseDateTime;
        }
        /// <summary>
        /// Widens the integer to double for AddMinutes; whole minutes pass through unchanged, so
        /// 1440 adds exactly one day.
        /// </summary>
        public override DateTime Invoke(int realTimeMin)
        {
            return this.baseDateTime.AddMinutes((double)realTimeMin);
        }
    }
    /// <summary>
    /// Same minute-offset-to-date mapping as RealTimeToDate1, held as its own function object with
    /// its own base.
    /// </summary>
    [Serializable]
    internal sealed class RealTimeToDate2 : FSharpFunc<int, DateTime>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public DateTime baseDateTime;
        [System.Diagnostics.DebuggerNonUserCode]
        internal RealTimeToDate2(DateTime baseDateTime)
        {
            this.baseDateTime = baseDateTime;
        }
        public override DateTime Invoke(int realTimeMin)
        {
            return this.baseDateTime.AddMinutes((double)realTimeMin);
        }
    }
    /// <summary>
    /// Same mapping as RealTimeToDate1: base plus realTimeMin minutes.
    /// </summary>
    [Serializable]
    internal sealed class RealTimeToDate3 : FSharpFunc<int, DateTime>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public DateTime baseDateTime;
        [System.Diagnostics.DebuggerNonUserCode]
        internal RealTimeToDate3(DateTime baseDateTime)
        {
            this.baseDateTime = baseDateTime;
        }
        public override DateTime Invoke(int realTimeMin)
        {
            return this.baseDateTime.AddMinutes((double)realTimeMin);
        }
    }
    /// <summary>
    /// Same mapping as RealTimeToDate1: base plus realTimeMin minutes.
    /// </summary>
    [Serializable]
    internal sealed class RealTimeToDate4 : FSharpFunc<int, DateTime>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public DateTime baseDateTime;
        [System.Diagnostics.DebuggerNonUserCode]
        internal RealTimeToDate4(DateTime baseDateTime)
        {
            this.baseDateTime = baseDateTime;
        }
        public override DateTime Invoke(int realTimeMin)
        {
            return this.baseDateTime.AddMinutes((double)realTimeMin);
        }
    }
    /// <summary>
    /// Same mapping as RealTimeToDate1: base plus realTimeMin minutes.
    /// </summary>
    [Serializable]
    internal sealed class RealTimeToDate5 : FSharpFunc<int, DateTime>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public DateTime baseDateTime;
        [System.Diagnostics.DebuggerNonUserCode]
        internal RealTimeToDate5(DateTime baseDateTime)
        {
            this.baseDateTime = baseDateTime;
        }
        public override DateTime Invoke(int realTimeMin)
        {
            return this.baseDateTime.AddMinutes((double)realTimeMin);
        }
    }
    /// <summary>
    /// Maps a calendar id to that calendar's name by using the id directly as a position in the
    /// schedule's calendar items, so ids must be valid indices into that storage.
    /// </summary>
    [Serializable]
    internal sealed class CalendarNameById<a> : FSharpFunc<int, string>
    {
        /// <summary>
        /// The calendars are read from this schedule on each call, not copied when the function is
        /// created.
        /// </summary>
        public Types.UnifiedSchedule<a> unifiedSchedule;
        [System.Diagnostics.DebuggerNonUserCode]
        internal CalendarNameById(Types.UnifiedSchedule<a> unifiedSchedule)
        {
            this.unifiedSchedule = unifiedSchedule;
        }
        public override string Invoke(int calId)
        {
            UtilFs.Collections.TypedIndexArray<Types.UnifiedCalendar> calendars = this.unifiedSchedule.calendars.items;
            // No range check is made here; a calId outside the storage fails in the underlying
            // indexing.
            return calendars.rawArrayUnsafe[calId].name;
        }
    }
    /// <summary>
    /// Same mapping as RealTimeToDate1: base plus realTimeMin minutes.
    /// </summary>
    [Serializable]
    internal sealed class RealTimeToDate6 : FSharpFunc<int, DateTime>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public DateTime baseDateTime;
        [System.Diagnostics.DebuggerNonUserCode]
        internal RealTimeToDate6(DateTime baseDateTime)
        {
            this.baseDateTime = baseDateTime;
        }
        public override DateTime Invoke(int realTimeMin)
        {
            return this.baseDateTime.AddMinutes((double)realTimeMin);
        }
    }
    /// <summary>
    /// Projection from a visual structure to its activity geometry dictionary keyed by int; it
    /// holds no state, so one shared Instance serves every caller.
    /// </summary>
    [Serializable]
    internal sealed class VisualActivityGeometries : FSharpFunc<ScheduleStructure.VisualStructure, Dictionary<int, Trees.ActivityGeometry>>
    {
        internal static readonly VisualActivityGeometries Instance = new VisualActivityGeometries();
        [System.Diagnostics.DebuggerNonUserCode]
        internal VisualActivityGeometries()
        {
        }
        public override Dictionary<int, Trees.ActivityGeometry> Invoke(ScheduleStructure.VisualStructure visual)
        {
            return visual.activityGeometry;
        }
    }
    /// <summary>
    /// Comparison for (id, impacts) pairs, suitable as a sort key comparer.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.CompilerServices.SpecialName]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal static class CompareImpactsByScore
    {
        /// <summary>
        /// Only Score decides the order and the id in Item1 is ignored, so two pairs with equal
        /// scores compare as 0 whatever their ids. Scores 3 and 5 give a negative result, so lower
        /// scores sort first in an ascending sort.
        /// </summary>
        internal static int Invoke(System.ValueTuple<int, TimelineAggregation.Impacts> first, System.ValueTuple<int, TimelineAggregation.Impacts> second)
        {
            TimelineAggregation.Impacts firstImpacts = first.Item2;
            TimelineAggregation.Impacts secondImpacts = second.Item2;
            return firstImpacts.Score.CompareTo(secondImpacts.Score);
        }
    }
    /// <summary>
    /// Extracts the change counts from a child node that records a structure change with inversion,
    /// as a four-part tuple for AddStructureChangeCounts1 to sum.
    /// </summary>
    [Serializable]
    internal sealed class StructureChangeCountsOfChild1 : FSharpFunc<TimelineNode, System.ValueTuple<int, int, int, int>>
    {
        /// <summary>
        /// Stateless, so one shared instance is reused.
        /// </summary>
        internal static readonly StructureChangeCountsOfChild1 Instance = new StructureChangeCountsOfChild1();
        [System.Diagnostics.DebuggerNonUserCode]
        internal StructureChangeCountsOfChild1()
        {
        }
        /// <summary>
        /// Result order is (added activities, removed activities, added relationships, removed
        /// relationships).
        /// </summary>
        public override System.ValueTuple<int, int, int, int> Invoke(TimelineNode child)
        {
            TimelineNodeType nodeType = child.NodeType;
            // Only a ScheduleRevision (tag 11) of a structure change with inversion (its event's
            // tag 1) is accepted, and the casts below rely on both checks.
            if (nodeType.Tag == 11)
            {
                if (((TimelineNodeType.ScheduleRevision)nodeType).item.cgc.Tag == AnnotatedSyntheticEvent.Tags.AnnotatedStructureChangedWithInversion)
                {
                    // The batch's isAddition flag picks the slots: an addition batch with 3
                    // activities and 2 relationships gives (3, 0, 2, 0), and the same batch as a
                    // removal gives (0, 3, 0, 2).
                    var counts = ((AnnotatedSyntheticEvent.AnnotatedStructureChangedWithInversion)((TimelineNodeType.ScheduleRevision)nodeType).item.cgc).item.@event.batch;
                    return counts.isAddition ? (counts.activities.Length, 0, counts.relationships.Length, 0) : (0, counts.activities.Length, 0, counts.relationships.Length);
                }
            }
            // There is no fallback value, so the caller must pass only children of the accepted
            // kind; any other node ends the whole aggregation with this exception.
            throw new System.Exception("impossible");
        }
    }
    /// <summary>
    /// Adds two count tuples position by position, in the two-argument form so a fold can call it
    /// directly without building an intermediate function.
    /// </summary>
    [Serializable]
    internal sealed class AddStructureChangeCounts1 : OptimizedClosures.FSharpFunc<System.ValueTuple<int, int, int, int>, System.ValueTuple<int, int, int, int>, System.ValueTuple<int, int, int, int>>
    {
        /// <summary>
        /// Stateless, so one shared instance is reused.
        /// </summary>
        internal static readonly AddStructureChangeCounts1 Instance = new AddStructureChangeCounts1();
        [System.Diagnostics.DebuggerNonUserCode]
        internal AddStructureChangeCounts1()
        {
        }
        /// <summary>
        /// Example: (3, 0, 2, 0) plus (0, 1, 0, 4) gives (3, 1, 2, 4). Addition is associative and
        /// commutative with (0, 0, 0, 0) as identity, so the order in which children are combined
        /// does not change the totals.
        /// </summary>
        public override System.ValueTuple<int, int, int, int> Invoke(System.ValueTuple<int, int, int, int> left, System.ValueTuple<int, int, int, int> right)
        {
            int leftRemovedRels = left.Item4;
            int leftAddedRels = left.Item3;
            int leftRemovedActs = left.Item2;
            int leftAddedActs = left.Item1;
            int rightRemovedRels = right.Item4;
            int rightAddedRels = right.Item3;
            int rightRemovedActs = right.Item2;
            int rightAddedActs = right.Item1;
            return new System.ValueTuple<int, int, int, int>(leftAddedActs + rightAddedActs, leftRemovedActs + rightRemovedActs, leftAddedRels + rightAddedRels, leftRemovedRels + rightRemovedRels);
        }
    }
    /// <summary>
    /// Counterpart of StructureChangeCountsOfChild1 for structure changes without inversion; the
    /// tuple layout and the addition/removal slot choice are the same.
    /// </summary>
    [Serializable]
    internal sealed class StructureChangeCountsOfChild2 : FSharpFunc<TimelineNode, System.ValueTuple<int, int, int, int>>
    {
        /// <summary>
        /// Stateless, so one shared instance is reused.
        /// </summary>
        internal static readonly StructureChangeCountsOfChild2 Instance = new StructureChangeCountsOfChild2();
        [System.Diagnostics.DebuggerNonUserCode]
        internal StructureChangeCountsOfChild2()
        {
        }
        public override System.ValueTuple<int, int, int, int> Invoke(TimelineNode child)
        {
            TimelineNodeType nodeType = child.NodeType;
            // Only a ScheduleRevision node (tag 11) can carry the event tested next; the casts
            // depend on this check.
            if (nodeType.Tag == 11)
            {
                // Accepts only the plain AnnotatedStructureChanged case, so a node carrying the
                // inversion variant is rejected here even though StructureChangeCountsOfChild1
                // accepts it.
                if (((TimelineNodeType.ScheduleRevision)nodeType).item.cgc.Tag == AnnotatedSyntheticEvent.Tags.AnnotatedStructureChanged)
                {
                    var counts = ((AnnotatedSyntheticEvent.AnnotatedStructureChanged)((TimelineNodeType.ScheduleRevision)nodeType).item.cgc).item.@event.batch;
                    // Same slot rule as the inversion variant: an addition fills slots 1 and 3, a
                    // removal fills slots 2 and 4.
                    return counts.isAddition ? (counts.activities.Length, 0, counts.relationships.Length, 0) : (0, counts.activities.Length, 0, counts.relationships.Length);
                }
            }
            // Any node not matched above ends the aggregation, so children must be filtered to
            // this event kind before mapping.
            throw new System.Exception("impossible");
        }
    }
    /// <summary>
    /// Position-wise sum of two count tuples, used with StructureChangeCountsOfChild2 the same way
    /// AddStructureChangeCounts1 is used with its extractor.
    /// </summary>
    [Serializable]
    internal sealed class AddStructureChangeCounts2 : OptimizedClosures.FSharpFunc<System.ValueTuple<int, int, int, int>, System.ValueTuple<int, int, int, int>, System.ValueTuple<int, int, int, int>>
    {
        /// <summary>
        /// Stateless, so one shared instance is reused.
        /// </summary>
        internal static readonly AddStructureChangeCounts2 Instance = new AddStructureChangeCounts2();
        [System.Diagnostics.DebuggerNonUserCode]
        internal AddStructureChangeCounts2()
        {
        }
        /// <summary>
        /// Example: (1, 0, 0, 0) plus (0, 2, 0, 1) gives (1, 2, 0, 1).
        /// </summary>
        public override System.ValueTuple<int, int, int, int> Invoke(System.ValueTuple<int, int, int, int> left, System.ValueTuple<int, int, int, int> right)
        {
            int leftRemovedRels = left.Item4;
            int leftAddedRels = left.Item3;
            int leftRemovedActs = left.Item2;
            int leftAddedActs = left.Item1;
            int rightRemovedRels = right.Item4;
            int rightAddedRels = right.Item3;
            int rightRemovedActs = right.Item2;
            int rightAddedActs = right.Item1;
            return new System.ValueTuple<int, int, int, int>(leftAddedActs + rightAddedActs, leftRemovedActs + rightRemovedActs, leftAddedRels + rightAddedRels, leftRemovedRels + rightRemovedRels);
        }
    }
    /// <summary>
    /// Base date plus min minutes; an input of 0 returns the base itself and 60 returns one hour
    /// later.
    /// </summary>
    [Serializable]
    internal sealed class MinutesToDate1 : FSharpFunc<int, DateTime>
    {
        /// <summary>
        /// Set by the constructor and read on each Invoke.
        /// </summary>
        public DateTime baseDate;
        [System.Diagnostics.DebuggerNonUserCode]
        internal MinutesToDate1(DateTime baseDate)
        {
            this.baseDate = baseDate;
        }
        public override DateTime Invoke(int min)
        {
            return this.baseDate.AddMinutes((double)min);
        }
    }
    /// <summary>
    /// Same base-plus-minutes mapping as MinutesToDate1.
    /// </summary>
    [Serializable]
    internal sealed class MinutesToDate2 : FSharpFunc<int, DateTime>
    {
        public DateTime baseDate;
        [System.Diagnostics.DebuggerNonUserCode]
        internal MinutesToDate2(DateTime baseDate)
        {
            this.baseDate = baseDate;
        }
        public override DateTime Invoke(int min)
        {
            return this.baseDate.AddMinutes((double)min);
        }
    }
    /// <summary>
    /// Same base-plus-minutes mapping as MinutesToDate1.
    /// </summary>
    [Serializable]
    internal sealed class MinutesToDate3 : FSharpFunc<int, DateTime>
    {
        public DateTime baseDate;
        [System.Diagnostics.DebuggerNonUserCode]
        internal MinutesToDate3(DateTime baseDate)
        {
            this.baseDate = baseDate;
        }
        public override DateTime Invoke(int min)
        {
            return this.baseDate.AddMinutes((double)min);
        }
    }
    /// <summary>
    /// Same base-plus-minutes mapping as MinutesToDate1.
    /// </summary>
    [Serializable]
    internal sealed class MinutesToDate4 : FSharpFunc<int, DateTime>
    {
        public DateTime baseDate;
        [System.Diagnostics.DebuggerNonUserCode]
        internal MinutesToDate4(DateTime baseDate)
        {
            this.baseDate = baseDate;
        }
        public override DateTime Invoke(int min)
        {
            return this.baseDate.AddMinutes((double)min);
        }
    }
    /// <summary>
    /// Shifts the base date by x minutes and renders it as text; the text format is decided
    /// entirely by Helpers.getNiceDateTimeString.
    /// </summary>
    [Serializable]
    internal sealed class MinutesToNiceDateString1 : FSharpFunc<int, string>
    {
        public DateTime baseDate;
        [System.Diagnostics.DebuggerNonUserCode]
        internal MinutesToNiceDateString1(DateTime baseDate)
        {
            this.baseDate = baseDate;
        }
        public override string Invoke(int x)
        {
            // The date is computed first, so an offset that leaves the DateTime range fails in
            // AddMinutes before any formatting happens.
            return Da.Shared.Helpers.getNiceDateTimeString(this.baseDate.AddMinutes((double)x));
        }
    }
    /// <summary>
    /// Same shift-then-format mapping as MinutesToNiceDateString1.
    /// </summary>
    [Serializable]
    internal sealed class MinutesToNiceDateString2 : FSharpFunc<int, string>
    {
        public DateTime baseDate;
        [System.Diagnostics.DebuggerNonUserCode]
        internal MinutesToNiceDateString2(DateTime baseDate)
        {
            this.baseDate = baseDate;
        }
        public override string Invoke(int x)
        {
            return Da.Shared.Helpers.getNiceDateTimeString(this.baseDate.AddMinutes((double)x));
        }
    }
    /// <summary>
    /// Forwards its string to the wrapped function and returns that result unchanged; it is the
    /// second step of CurriedFormat1.
    /// </summary>
    [Serializable]
    internal sealed class PartialFormat1 : FSharpFunc<string, string>
    {
        /// <summary>
        /// The function produced by CurriedFormat1 after its first argument was applied.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpFunc<string, string> inner;
        [System.Diagnostics.DebuggerNonUserCode]
        internal PartialFormat1(FSharpFunc<string, string> inner)
        {
            this.inner = inner;
        }
        public override string Invoke(string value)
        {
            return this.inner.Invoke(value);
        }
    }
    /// <summary>
    /// Takes two strings one at a time: CurriedFormat1(f).Invoke(a).Invoke(b) returns the same
    /// result as f.Invoke(a).Invoke(b).
    /// </summary>
    [Serializable]
    internal sealed class CurriedFormat1 : FSharpFunc<string, FSharpFunc<string, string>>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpFunc<string, FSharpFunc<string, string>> formatter;
        [System.Diagnostics.DebuggerNonUserCode]
        internal CurriedFormat1(FSharpFunc<string, FSharpFunc<string, string>> formatter)
        {
            this.formatter = formatter;
        }
        public override FSharpFunc<string, string> Invoke(string value)
        {
            // The formatter runs on the first string immediately, so any work or exception it
            // causes happens here and not when the second string arrives.
            FSharpFunc<string, string> f = this.formatter.Invoke(value);
            return new PartialFormat1(f);
        }
    }
    /// <summary>
    /// Same shift-then-format mapping as MinutesToNiceDateString1.
    /// </summary>
    [Serializable]
    internal sealed class MinutesToNiceDateString3 : FSharpFunc<int, string>
    {
        public DateTime baseDate;
        [System.Diagnostics.DebuggerNonUserCode]
        internal MinutesToNiceDateString3(DateTime baseDate)
        {
            this.baseDate = baseDate;
        }
        public override string Invoke(int x)
        {
            return Da.Shared.Helpers.getNiceDateTimeString(this.baseDate.AddMinutes((double)x));
        }
    }
    /// <summary>
    /// Same shift-then-format mapping as MinutesToNiceDateString1.
    /// </summary>
    [Serializable]
    internal sealed class MinutesToNiceDateString4 : FSharpFunc<int, string>
    {
        public DateTime baseDate;
        [System.Diagnostics.DebuggerNonUserCode]
        internal MinutesToNiceDateString4(DateTime baseDate)
        {
            this.baseDate = baseDate;
        }
        public override string Invoke(int x)
        {
            return Da.Shared.Helpers.getNiceDateTimeString(this.baseDate.AddMinutes((double)x));
        }
    }
    /// <summary>
    /// Forwarding wrapper used as the second step of CurriedFormat2, with the same behaviour as
    /// PartialFormat1.
    /// </summary>
    [Serializable]
    internal sealed class PartialFormat2 : FSharpFunc<string, string>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpFunc<string, string> inner;
        [System.Diagnostics.DebuggerNonUserCode]
        internal PartialFormat2(FSharpFunc<string, string> inner)
        {
            this.inner = inner;
        }
        public override string Invoke(string value)
        {
            return this.inner.Invoke(value);
        }
    }
    /// <summary>
    /// Two-step formatter matching CurriedFormat1: the first string is applied at once and the
    /// returned function is wrapped in PartialFormat2.
    /// </summary>
    [Serializable]
    internal sealed class CurriedFormat2 : FSharpFunc<string, FSharpFunc<string, string>>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpFunc<string, FSharpFunc<string, string>> formatter;
        [System.Diagnostics.DebuggerNonUserCode]
        internal CurriedFormat2(FSharpFunc<string, FSharpFunc<string, string>> formatter)
        {
            this.formatter = formatter;
        }
        public override FSharpFunc<string, string> Invoke(string value)
        {
            FSharpFunc<string, string> f = this.formatter.Invoke(value);
            return new PartialFormat2(f);
        }
    }
    /// <summary>
    /// Same base-plus-minutes mapping as MinutesToDate1.
    /// </summary>
    [Serializable]
    internal sealed class MinutesToDate5 : FSharpFunc<int, DateTime>
    {
        public DateTime baseDate;
        [System.Diagnostics.DebuggerNonUserCode]
        internal MinutesToDate5(DateTime baseDate)
        {
            this.baseDate = baseDate;
        }
        public override DateTime Invoke(int min)
        {
            return this.baseDate.AddMinutes((double)min);
        }
    }
    /// <summary>
    /// Same base-plus-minutes mapping as MinutesToDate1.
    /// </summary>
    [Serializable]
    internal sealed class MinutesToDate6 : FSharpFunc<int, DateTime>
    {
        public DateTime baseDate;
        [System.Diagnostics.DebuggerNonUserCode]
        internal MinutesToDate6(DateTime baseDate)
        {
            this.baseDate = baseDate;
        }
        public override DateTime Invoke(int min)
        {
            return this.baseDate.AddMinutes((double)min);
        }
    }
    /// <summary>
    /// Same base-plus-minutes mapping as MinutesToDate1.
    /// </summary>
    [Serializable]
    internal sealed class MinutesToDate7 : FSharpFunc<int, DateTime>
    {
        public DateTime baseDate;
        [System.Diagnostics.DebuggerNonUserCode]
        internal MinutesToDate7(DateTime baseDate)
        {
            this.baseDate = baseDate;
        }
        public override DateTime Invoke(int min)
        {
            return this.baseDate.AddMinutes((double)min);
        }
    }
    /// <summary>
    /// Same base-plus-minutes mapping as MinutesToDate1.
    /// </summary>
    [Serializable]
    internal sealed class MinutesToDate8 : FSharpFunc<int, DateTime>
    {
        public DateTime baseDate;
        [System.Diagnostics.DebuggerNonUserCode]
        internal MinutesToDate8(DateTime baseDate)
        {
            this.baseDate = baseDate;
        }
        public override DateTime Invoke(int min)
        {
            return this.baseDate.AddMinutes((double)min);
        }
    }
    /// <summary>
    /// Converts an external early-start value to a calendar date by reading its Date field as a
    /// minute offset from the base.
    /// </summary>
    [Serializable]
    internal sealed class ExternalEarlyStartToDate : FSharpFunc<Drarotro.Scheduling.ExternalEarlyStartDate, DateTime>
    {
        public DateTime baseDate;
        [System.Diagnostics.DebuggerNonUserCode]
        internal ExternalEarlyStartToDate(DateTime baseDate)
        {
            this.baseDate = baseDate;
        }
        public override DateTime Invoke(Drarotro.Scheduling.ExternalEarlyStartDate earlyStart)
        {
            // Date is an integer minute count: 1440 places the early start exactly one day after
            // baseDate.
            int min = earlyStart.Date;
            return this.baseDate.AddMinutes((double)min);
        }
    }
}
