/*
 * Defines value types and records that describe progress arrows. ArrowImpactfulness is a
 * three-case tag whose ordering, equality and hash all come from one int.
 * RelationshipProgressArrows orders and compares on startIdx and count. ProgressArrowsLookup maps
 * integer ids to activity and relationship entries, and ProgressArrows bundles that lookup with
 * two typed arrow arrays under an id. Each record's Equals(x, comp) and GetHashCode(comp) visit
 * the same fields as the plain overloads but pass the given comparer down into nested values, so
 * the two pairs must change together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;
using UtilFs;
using UtilFs.Collections;

namespace Da.Arrows
{
    public static partial class Core
    {
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Size = 1, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public readonly partial struct ArrowImpactfulness : IEquatable<ArrowImpactfulness>, global::System.IComparable, IStructuralEquatable, global::System.IComparable<ArrowImpactfulness>, IStructuralComparable
        {
            /// <summary>
            /// Case index read by every comparison, equality and hash in this struct. The static
            /// properties below set it to 0 for Impactful, 1 for NearImpactful and 2 for
            /// NonImpactful.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Internal, so code outside the assembly gets values only through the three static
            /// case properties. The argument is stored without any range check.
            /// </summary>
            [DebuggerNonUserCode]
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ArrowImpactfulness))]
            internal ArrowImpactfulness(int _tag)
            {
                this._tag = _tag;
            }

            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                ArrowImpactfulness @this = this;
                // Builds the text shown by the DebuggerDisplay attribute on the struct using F#
                // structured printing with the "%+0.8A" format, and the "nq" in that attribute
                // keeps the debugger from wrapping the result in quotes.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ArrowImpactfulness, string>, Unit, string, string, string>("%+0.8A")).Invoke(@this);
            }

            public override string ToString()
            {
                // Uses the F# "%+A" structured format, so the text is produced by the F# printer
                // rather than by hand-written code here.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ArrowImpactfulness, string>, Unit, string, string, ArrowImpactfulness>("%+A")).Invoke(
                    this);
            }

            /// <summary>
            /// Orders cases by tag: Impactful &lt; NearImpactful &lt; NonImpactful. The result is
            /// the tag difference, not just -1/0/1. For example, NonImpactful against Impactful
            /// gives 2 - 0 = 2, so callers should test only the sign.
            /// </summary>
            public int CompareTo(ArrowImpactfulness obj)
            {
                ArrowImpactfulness that = this;
                int tag = that._tag;
                int tag2 = obj._tag;
                if (tag == tag2)
                {
                    return 0;
                }
                return tag - tag2;
            }

            public int CompareTo(
                object obj)
            {
                // The unboxing cast throws when obj is null or is not an ArrowImpactfulness, so
                // this overload never returns a sign for mixed types.
                return CompareTo((ArrowImpactfulness)obj);
            }

            /// <summary>
            /// The comparer argument is not used, so the result is always the same as the strongly
            /// typed CompareTo: a tag difference such as 1 - 2 = -1 for NearImpactful against
            /// NonImpactful.
            /// </summary>
            public int CompareTo(object obj, global::System.Collections.IComparer comp)
            {
                ArrowImpactfulness other = (ArrowImpactfulness)obj;
                ArrowImpactfulness thisFast = this;
                int tag = thisFast._tag;
                int tag2 = other._tag;
                if (tag == tag2) {
                    return 0;
                }
                return tag - tag2;
            }

            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                ArrowImpactfulness @this = this;
                // The hash is the tag itself (0, 1 or 2), and the comparer is ignored. Equal cases
                // therefore always share a hash, which keeps this consistent with Equals.
                return @this._tag;
            }

            public override int GetHashCode()
            {
                // Routes the parameterless hash through the comparer overload with the F# generic
                // comparer, so both give the same value.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares tags only, and the comparer is ignored. Two separately built Impactful
            /// values are equal because each holds tag 0.
            /// </summary>
            public bool Equals(ArrowImpactfulness obj, global::System.Collections.IEqualityComparer comp)
            {
                ArrowImpactfulness @this = this;
                int tag = @this._tag;
                int tag2 = obj._tag;
                return tag == tag2;
            }

            /// <summary>
            /// Raw case number for callers that switch on an int. The Is* properties below test
            /// this value.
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
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                public static ArrowImpactfulness Impactful
            {
                // Each read builds a fresh struct with tag 0, which is harmless because equality
                // compares tags only.
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                [DebuggerNonUserCode]
                get
                {
                    return new ArrowImpactfulness(0);
                }
            }


            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsImpactful
            {
                [DebuggerNonUserCode]
                get
                {
                    // True only for tag 0. A value built through the internal constructor with any
                    // other number fails all three Is* tests.
                    return Tag == 0;
                }
            }
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                public static ArrowImpactfulness NearImpactful
            {
                // Each read builds a fresh struct with tag 1.
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                [DebuggerNonUserCode]
                get
                {
                    return new ArrowImpactfulness(1);
                }
            }


            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsNearImpactful
            {
                [DebuggerNonUserCode]
                get
                {
                    return Tag == 1;
                }
            }
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                public static ArrowImpactfulness NonImpactful
            {
                // Each read builds a fresh struct with tag 2, the highest in the order used by
                // CompareTo.
                [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
                [DebuggerNonUserCode]
                get
                {
                    return new ArrowImpactfulness(2);
                }
            }


            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsNonImpactful
            {
                [DebuggerNonUserCode]
                get
                {
                    return Tag == 2;
                }
            }
        }
        public readonly partial struct RelationshipProgressArrows : IEquatable<RelationshipProgressArrows>, global::System.IComparable, IStructuralEquatable, global::System.IComparable<RelationshipProgressArrows>, IStructuralComparable
        {
            /// <summary>
            /// The unboxing cast throws on null or on another type. The comparer argument is unused
            /// because startIdx and count are compared directly as ints.
            /// </summary>
            public int CompareTo(object obj, global::System.Collections.IComparer comp)
            {
                RelationshipProgressArrows other = (RelationshipProgressArrows)obj;
                RelationshipProgressArrows thisFast = this;
                int num = 0;
                // This gives -1, 0 or 1 without subtracting, so large or negative startIdx values
                // cannot overflow. For example, startIdx 7 against 3 gives 1 - 0 = 1.
                num = ((thisFast.startIdx > other.startIdx) ? 1 : 0) - ((thisFast.startIdx < other.startIdx) ? 1 : 0);
                // startIdx decides the order, and count is compared only when startIdx values are equal. For
                // example, (startIdx 2, count 9) sorts before (startIdx 3, count 0).
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                // The result uses the same -1/0/1 form as the startIdx step, so the result is always in
                // that range.
                return ((thisFast.count > other.count) ? 1 : 0) - ((thisFast.count < other.count) ? 1 : 0);
            }

            /// <summary>
            /// Folds count first and then startIdx into one value, and passes each int through the
            /// given comparer.
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                RelationshipProgressArrows thisFast = this;
                int num = 0;
                // Starting from 0, the first step leaves only the constant plus the hash of count.
                // The second step mixes startIdx into that value with shifts, so swapping startIdx and count
                // usually changes the hash.
                num = -1640531527 + ((((num << 6) + global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, thisFast.count)) + (num >> 2)));
                return -1640531527 + ((((num << 6) + global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, thisFast.startIdx)) + (num >> 2)));
            }

            public override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Both fields must match, and a differing startIdx returns false without reading
            /// count. The comparer argument is not consulted, so this gives the same result as the
            /// plain Equals below.
            /// </summary>
            public bool Equals(RelationshipProgressArrows obj, global::System.Collections.IEqualityComparer comp)
            {
                if (startIdx == obj.startIdx)
                {
                    return count == obj.count;
                }
                return false;
            }

            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                // A null or non-matching obj fails the type test and returns false instead of
                // throwing, unlike CompareTo(object), which casts without checking.
                if (obj is RelationshipProgressArrows)
                {
                    RelationshipProgressArrows relationshipArrows = (RelationshipProgressArrows)obj;
                    return Equals(relationshipArrows, comp);
                }
                return false;
            }

            /// <summary>
            /// Uses the same field test as the comparer overload, so the two always agree.
            /// </summary>
            public bool Equals(RelationshipProgressArrows obj)
            {
                if (startIdx == obj.startIdx)
                {
                    return count == obj.count;
                }
                return false;
            }

            public override bool Equals(object obj)
            {
                if (obj is RelationshipProgressArrows)
                {
                    return Equals((RelationshipProgressArrows)obj);
                }
                return false;
            }
        }
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public partial class ProgressArrowsLookup
        {
            /// <summary>
            /// Maps a relationship id to its RelationshipProgressArrows entry.
            /// TryGetRelationshipArrows reads it through RelationshipLookup.
            /// </summary>
            internal Dictionary<int, RelationshipProgressArrows> relationshipLookup;

            /// <summary>
            /// Maps an activity id to its ActivityProgressArrows entry. TryGetActivityArrows reads
            /// it through ActivityLookup.
            /// </summary>
            internal Dictionary<int, ActivityProgressArrows> activityLookup;

            /// <summary>
            /// Stores the two dictionary references as passed, so later changes a caller makes to
            /// those dictionaries are seen by this lookup. Note that the parameter order is
            /// activity first and relationship second.
            /// </summary>
            public ProgressArrowsLookup(Dictionary<int, ActivityProgressArrows> activityLookup, Dictionary<int, RelationshipProgressArrows> relationshipLookup) =>
                (this.activityLookup, this.relationshipLookup) = (activityLookup, relationshipLookup);

            /// <summary>
            /// Returns the stored dictionary itself, so callers holding it can add or remove
            /// entries that every later TryGetActivityArrows call will see.
            /// </summary>
            public Dictionary<int, ActivityProgressArrows> ActivityLookup => activityLookup;

            public Dictionary<int, RelationshipProgressArrows> RelationshipLookup => relationshipLookup;

            public FSharpValueOption<ActivityProgressArrows> TryGetActivityArrows(int actId)
            {
                ProgressArrowsLookup @this = this;
                // Hands the dictionary and id to General.TryGetValueFast and returns its value
                // option unchanged. Callers must check the option's case before using the entry.
                return General.TryGetValueFast(@this.ActivityLookup, actId);
            }

            public FSharpValueOption<RelationshipProgressArrows> TryGetRelationshipArrows(int relId)
            {
                ProgressArrowsLookup @this = this;
                // Same pattern as TryGetActivityArrows, but over the relationship dictionary keyed
                // by relationship id.
                return General.TryGetValueFast(@this.RelationshipLookup, relId);
            }
        }
        /// <summary>
        /// Immutable record that pairs an id with activity and relationship arrow arrays and the id
        /// lookup for them. Its equality and hash cover all four fields.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class ProgressArrows : IEquatable<ProgressArrows>, IStructuralEquatable
        {
            /// <summary>
            /// Compared first in Equals, so records with different ids are rejected before any
            /// array is compared.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _id;

            /// <summary>
            /// Activity arrows held in a TypedIndexArray. TotalNumArrows counts them through its
            /// raw array.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly TypedIndexArray<ActivityProgressArrow> _activityArrows;

            /// <summary>
            /// Relationship arrows. Their raw array length is the second term of TotalNumArrows.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly TypedIndexArray<RelationshipProgressArrow> _relationshipArrows;

            /// <summary>
            /// Shared lookup object, stored by reference. Equality and hashing pass it to F#
            /// generic equality and hashing with the comparer in use.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ProgressArrowsLookup _lookup;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public int id
            {
                [DebuggerNonUserCode]
                get
                {
                    return _id;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public TypedIndexArray<ActivityProgressArrow> activityArrows
            {
                [DebuggerNonUserCode]
                get
                {
                    return _activityArrows;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public TypedIndexArray<RelationshipProgressArrow> relationshipArrows
            {
                [DebuggerNonUserCode]
                get
                {
                    return _relationshipArrows;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public ProgressArrowsLookup lookup
            {
                [DebuggerNonUserCode]
                get
                {
                    return _lookup;
                }
            }

            /// <summary>
            /// Stores the four values as given, with no null or length checks. The arrays and
            /// lookup are held by reference, so they are shared with the caller.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ProgressArrows))]
            public ProgressArrows(int id, TypedIndexArray<ActivityProgressArrow> activityArrows, TypedIndexArray<RelationshipProgressArrow> relationshipArrows, ProgressArrowsLookup lookup) : base()
            {
                this._id = id;
                this._activityArrows = activityArrows;
                this._relationshipArrows = relationshipArrows;
                this._lookup = lookup;
            }

            public override string ToString()
            {
                ProgressArrows @this = this;

                // Formats the record with the F# "%+A" structured printer, which walks the fields.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ProgressArrows, string>, Unit, string, string, ProgressArrows>("%+A")).Invoke(@this);
            }

            /// <summary>
            /// Folds the fields in reverse order (lookup, relationshipArrows, activityArrows, then
            /// id). Each step is num = C + (fieldHash + (num &lt;&lt; 6) + (num &gt;&gt; 2)), so
            /// every field affects the result and field order matters.
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                ProgressArrows @this = this;
                if (@this != null)
                {
                    int num = 0;
                    num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProgressArrowsLookup>(comp, @this._lookup) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<TypedIndexArray<RelationshipProgressArrow>>(comp, @this._relationshipArrows) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<TypedIndexArray<ActivityProgressArrow>>(comp, @this._activityArrows) + ((num << 6) + (num >> 2)));
                    // The id is added as its own hash, with no comparer call, because it is a
                    // plain int.
                    num = -1640531527 + (@this._id + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Checks fields in declaration order and stops at the first mismatch: the cheap id
            /// test first, then the two arrays and the lookup through the given comparer. The
            /// checks match the fields folded by GetHashCode(comp), so equal records hash alike.
            /// </summary>
            public bool Equals(ProgressArrows obj, global::System.Collections.IEqualityComparer comp)
            {
                ProgressArrows that = this;
                if (that != null)
                {
                    if (obj != null)
                    {
                        if (that.id == obj.id)
                        {
                            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<TypedIndexArray<ActivityProgressArrow>>(comp, that.activityArrows, obj.activityArrows))
                            {
                                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<TypedIndexArray<RelationshipProgressArrow>>(comp, that.relationshipArrows, obj.relationshipArrows))
                                {
                                    return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProgressArrowsLookup>(comp, that.lookup, obj.lookup);
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                // A null obj or another type fails the pattern test and gives false, so this never
                // throws on mixed input.
                if (obj is ProgressArrows obj2)
                {
                    return Equals(obj2, comp);
                }
                return false;
            }

            /// <summary>
            /// Sums the lengths of the two raw arrays behind the typed arrays. For example, 3
            /// activity arrows and 5 relationship arrows give 8.
            /// </summary>
            public int TotalNumArrows
            {
                get
                {
                    ProgressArrows @this = this;
                    TypedIndexArray<ActivityProgressArrow> typedIndexArray = @this.activityArrows;
                    int length = typedIndexArray.rawArrayUnsafe.Length;
                    TypedIndexArray<RelationshipProgressArrow> typedIndexArray2 = @this.relationshipArrows;
                    return length + typedIndexArray2.rawArrayUnsafe.Length;
                }
            }

            /// <summary>
            /// Follows the same steps as the comparer overload but uses F# generic equality in its
            /// equivalence-relation form with no comparer argument. It is the overload reached by
            /// the plain Equals(object) and by IEquatable.
            /// </summary>
            public bool Equals(ProgressArrows obj)
            {
                ProgressArrows that = this;
                if (that != null)
                {
                    if (obj != null)
                    {
                        if (that.id == obj.id)
                        {
                            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<TypedIndexArray<ActivityProgressArrow>>(that.activityArrows, obj.activityArrows))
                            {
                                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<TypedIndexArray<RelationshipProgressArrow>>(that.relationshipArrows, obj.relationshipArrows))
                                {
                                    return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProgressArrowsLookup>(that.lookup, obj.lookup);
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// A typed match forwards to Equals(ProgressArrows), and a null or foreign obj gives
            /// false.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                if (obj is ProgressArrows obj2)
                {
                    return Equals(obj2);
                }
                return false;
            }
        }

        /// <summary>
        /// Immutable record of one path: an index, a driven target finish value, two flags for the
        /// first and last activity, and slices of activity ids, relationship ids and arrow ids.
        /// Equality and hashing cover all seven fields.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class BasicAnalysisPath : IEquatable<BasicAnalysisPath>, IStructuralEquatable
        {
            /// <summary>
            /// Compared first in both Equals overloads, so paths with different idx fail on the
            /// first test.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _idx;

            /// <summary>
            /// Plain int compared directly in Equals and added directly as its own hash.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _drivenTargetFinish;

            /// <summary>
            /// Flag for the first activity. GetHashCode counts it as 1 or 0.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly bool _duplicateFirstAct;

            /// <summary>
            /// Flag for the last activity. GetHashCode counts it as 1 or 0 and folds it in just
            /// after the slices.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly bool _duplicateLastAct;

            /// <summary>
            /// ReadOnlyMemory is a view over a buffer, and its own Equals matches on the same
            /// backing object, start and length, not on the elements. Two paths holding the same
            /// ids in different buffers can therefore compare unequal.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ReadOnlyMemory<int> _activities;

            /// <summary>
            /// Relationship id slice, held as a view over the caller's buffer in the same way as
            /// activities.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ReadOnlyMemory<int> _relationships;

            /// <summary>
            /// Arrow ids for the path, held as a read-only slice.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ReadOnlyMemory<ArrowId> _arrows;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public int idx
            {
                [DebuggerNonUserCode]
                get
                {
                    return _idx;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int drivenTargetFinish
            {
                [DebuggerNonUserCode]
                get
                {
                    return _drivenTargetFinish;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public bool duplicateFirstAct
            {
                [DebuggerNonUserCode]
                get
                {
                    return _duplicateFirstAct;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public bool duplicateLastAct
            {
                [DebuggerNonUserCode]
                get
                {
                    return _duplicateLastAct;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public ReadOnlyMemory<int> activities
            {
                [DebuggerNonUserCode]
                get
                {
                    return _activities;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public ReadOnlyMemory<int> relationships
            {
                [DebuggerNonUserCode]
                get
                {
                    return _relationships;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 6)]
            public ReadOnlyMemory<ArrowId> arrows
            {
                [DebuggerNonUserCode]
                get
                {
                    return _arrows;
                }
            }

            /// <summary>
            /// Stores all seven values as given. The memory slices keep referring to the caller's
            /// buffers, so changes to those buffers through other references show up in this path.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(BasicAnalysisPath))]
            public BasicAnalysisPath(int idx, int drivenTargetFinish, bool duplicateFirstAct, bool duplicateLastAct, ReadOnlyMemory<int> activities, ReadOnlyMemory<int> relationships, ReadOnlyMemory<ArrowId> arrows) : base()
            {
                this._idx = idx;
                this._drivenTargetFinish = drivenTargetFinish;
                this._duplicateFirstAct = duplicateFirstAct;
                this._duplicateLastAct = duplicateLastAct;
                this._activities = activities;
                this._relationships = relationships;
                this._arrows = arrows;
            }

            public override string ToString()
            {
                BasicAnalysisPath @this = this;

                // Formats the record with the F# "%+A" structured printer.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<BasicAnalysisPath, string>, Unit, string, string, BasicAnalysisPath>("%+A")).Invoke(@this);
            }

            /// <summary>
            /// Folds the seven fields in reverse order, from arrows down to idx, with the same
            /// shift-and-add step used in ProgressArrows. The first step starts from num = 0, so it
            /// reduces to C + hash(arrows).
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                BasicAnalysisPath @this = this;
                if (@this != null)
                {
                    int num = 0;
                    num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ReadOnlyMemory<ArrowId>>(comp, @this._arrows) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ReadOnlyMemory<int>>(comp, @this._relationships) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ReadOnlyMemory<int>>(comp, @this._activities) + ((num << 6) + (num >> 2)));
                    // The bools enter as 1 or 0, so the two flags contribute only through where
                    // they sit in the fold order.
                    num = -1640531527 + ((@this._duplicateLastAct ? 1 : 0) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((@this._duplicateFirstAct ? 1 : 0) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (@this._drivenTargetFinish + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (@this._idx + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares the four scalar fields first, so a mismatch is found before any slice
            /// comparison runs. The three memory slices are then checked through the given
            /// comparer, in the same field set that GetHashCode(comp) hashes.
            /// </summary>
            public bool Equals(BasicAnalysisPath obj, global::System.Collections.IEqualityComparer comp)
            {
                BasicAnalysisPath that = this;
                if (that != null)
                {
                    if (obj != null)
                    {
                        if (that.idx == obj.idx)
                        {
                            if (that.drivenTargetFinish == obj.drivenTargetFinish)
                            {
                                if (that.duplicateFirstAct == obj.duplicateFirstAct)
                                {
                                    if (that.duplicateLastAct == obj.duplicateLastAct)
                                    {
                                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ReadOnlyMemory<int>>(comp, that.activities, obj.activities))
                                        {
                                            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ReadOnlyMemory<int>>(comp, that.relationships, obj.relationships))
                                            {
                                                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ReadOnlyMemory<ArrowId>>(comp, that.arrows, obj.arrows);
                                            }
                                            return false;
                                        }
                                        return false;
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// A null or non-BasicAnalysisPath obj returns false rather than throwing.
            /// </summary>
            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                if (obj is BasicAnalysisPath obj2)
                {
                    return Equals(obj2, comp);
                }
                return false;
            }

            /// <summary>
            /// Uses the same order as the comparer overload, but compares the slices with F#
            /// equivalence-relation equality and no comparer. Plain Equals(object) and IEquatable
            /// use this overload.
            /// </summary>
            public bool Equals(BasicAnalysisPath obj)
            {
                BasicAnalysisPath that = this;
                if (that != null)
                {
                    if (obj != null)
                    {
                        if (that.idx == obj.idx)
                        {
                            if (that.drivenTargetFinish == obj.drivenTargetFinish)
                            {
                                if (that.duplicateFirstAct == obj.duplicateFirstAct)
                                {
                                    if (that.duplicateLastAct == obj.duplicateLastAct)
                                    {
                                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ReadOnlyMemory<int>>(that.activities, obj.activities))
                                        {
                                            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ReadOnlyMemory<int>>(that.relationships, obj.relationships))
                                            {
                                                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ReadOnlyMemory<ArrowId>>(that.arrows, obj.arrows);
                                            }
                                            return false;
                                        }
                                        return false;
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// A typed match forwards to Equals(BasicAnalysisPath), and anything else, including
            /// null, gives false.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                if (obj is BasicAnalysisPath obj2)
                {
                    return Equals(obj2);
                }
                return false;
            }
        }
    }
}
