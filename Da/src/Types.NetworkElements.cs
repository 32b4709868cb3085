/*
 * Defines the value types a scheduling network is stored with. RelsHandle marks an
 * offset-and-count slice of a shared relationship array, UnifiedRel and VirtualRel each record one
 * predecessor-successor link, and VirtualActivityDesc packs a virtual activity's type tag and ID
 * into a single int. VirtualNetwork exposes per-activity arrays of these descriptors and handles
 * next to its VirtualRel storage. Each struct implements equality, hashing and ordering by hand
 * over its fields, and the comparer arguments of the structural interfaces are never consulted.
 * Hashes fold the fields in the reverse of the order the comparisons use.
 */
using Microsoft.FSharp.Core;
using Drarotro;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using UtilFs.Collections;

namespace Da
{
    public static partial class Types
    {
        /// <summary>
        /// Pointing to a slice in the series of related indices in the
        /// predecessor/successor relationship series array.
        /// </summary>
        public readonly partial struct RelsHandle : IEquatable<RelsHandle>, System.Collections.IStructuralEquatable, IComparable<RelsHandle>, IComparable, System.Collections.IStructuralComparable
        {
            /// <summary>
            /// Number of consecutive entries in the slice, counted from offset; a count of zero
            /// describes an empty slice wherever its offset points.
            /// </summary>
            public int count
            {
                get { return this._count; }
            }

            /// <summary>
            /// The DynamicDependency attribute tells the .NET trimmer to keep every public and
            /// non-public field and property of this type whenever the constructor is kept, so
            /// reflection-based printing such as the ToString below still finds the members.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(RelsHandle))]
            public RelsHandle(int offset, int count)
            {
                // The values are stored as given, with no check that offset or count is
                // non-negative or within the target array's length.
                this._offset = offset;
                this._count = count;
            }

            public override string ToString()
            {
                // Uses F#'s structured '%+A' formatter, so the text layout comes from the F#
                // printer and not from a hand-built string.
                var format = new PrintfFormat<FSharpFunc<RelsHandle, string>, Unit, string, string, RelsHandle>("%+A");
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RelsHandle, string>>(format).Invoke(this);
            }

            public int CompareTo(RelsHandle obj)
            {
                // Ordering is by offset first and count second, so handles sort by where their
                // slices start: (2, 9) precedes (3, 1), and (3, 1) precedes (3, 4).
                int result = this.offset.CompareTo(obj.offset);
                if (result != 0)
                {
                    return result;
                }
                // Reached only when the offsets are equal, so the count breaks the tie.
                return this._count.CompareTo(obj.count);
            }

            public int CompareTo(object obj)
            {
                // Unboxing to RelsHandle throws if obj is null or of any other type; the method
                // does not return a sign for mismatched types.
                return this.CompareTo((RelsHandle)obj);
            }

            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                // The supplied comparer is ignored, so the result is always the same as the plain
                // typed comparison.
                return this.CompareTo((RelsHandle)obj);
            }

            /// <summary>
            /// The comparer argument is unused; the hash depends only on count and offset.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                int num = 0;
                // With the accumulator starting at zero, this first step reduces to the constant
                // plus count.
                num = -1640531527 + (this._count + (num << 6) + (num >> 2));
                // Folds offset into the previous accumulator: its value shifted left 6 plus its
                // value shifted right 2, added to offset and the constant, so swapping offset and
                // count usually gives a different hash.
                num = -1640531527 + (this.offset + (num << 6) + (num >> 2));
                return num;
            }

            public override int GetHashCode()
            {
                // Forwards to the structural overload; because that overload ignores its comparer,
                // the choice of F#'s generic comparer has no effect on the result.
                return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Field-by-field equality that agrees with CompareTo returning zero and with the hash,
            /// which keeps the type consistent as a dictionary key or set element.
            /// </summary>
            public bool Equals(RelsHandle obj, System.Collections.IEqualityComparer comp)
            {
                return this.offset == obj.offset && this._count == obj.count;
            }

            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                // Returns false for null or for a boxed value of any other type instead of
                // throwing, unlike CompareTo(object).
                return obj is RelsHandle other && this.Equals(other, comp);
            }

            public bool Equals(RelsHandle obj)
            {
                return this.offset == obj.offset && this._count == obj.count;
            }

            /// <summary>
            /// Pattern matching unboxes obj, so a boxed RelsHandle with the same offset and count
            /// compares equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is RelsHandle other && this.Equals(other);
            }
        }

        /// <param name="id">The index in the original instance's array of relationships.</param>
        /// <param name="predActId">The ID of the predecessor activity.</param>
        /// <param name="succActId">The ID of the successor activity.</param>
        /// <param name="relType">The type of the relationship.</param>
        [Struct]
        [Serializable]
        public readonly partial struct UnifiedRel : IEquatable<UnifiedRel>, System.Collections.IStructuralEquatable, IComparable<UnifiedRel>, IComparable, System.Collections.IStructuralComparable
        {
            /// <summary>
            /// Position of this relationship in the source instance's relationship array, and the
            /// first key in the ordering below.
            /// </summary>
            public int id { get; }

            public int predActId { get; }

            public int succActId { get; }

            /// <summary>
            /// Compared and hashed through its underlying integer value.
            /// </summary>
            public RelationshipType relType { get; }

            /// <summary>
            /// Lets the trimmer keep all fields and properties, matching the reflection-driven
            /// '%+A' printing in ToString.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(UnifiedRel))]
            public UnifiedRel(int id, int predActId, int succActId, RelationshipType relType)
            {
                this.id = id;
                this.predActId = predActId;
                this.succActId = succActId;
                this.relType = relType;
            }

            /// <summary>
            /// Same F# structured formatting as RelsHandle, printing all four properties.
            /// </summary>
            public override string ToString()
            {
                var format = new PrintfFormat<FSharpFunc<UnifiedRel, string>, Unit, string, string, UnifiedRel>("%+A");
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<UnifiedRel, string>>(format).Invoke(this);
            }

            /// <summary>
            /// Lexicographic order over id, predActId, succActId, then relType; later fields matter
            /// only when every earlier one is equal.
            /// </summary>
            public int CompareTo(UnifiedRel obj)
            {
                int result = this.id.CompareTo(obj.id);
                if (result != 0)
                {
                    return result;
                }
                result = this.predActId.CompareTo(obj.predActId);
                if (result != 0)
                {
                    return result;
                }
                result = this.succActId.CompareTo(obj.succActId);
                if (result != 0)
                {
                    return result;
                }
                // The enum is cast to int so the tie-break follows the numeric values of
                // RelationshipType, not the names.
                return ((int)this.relType).CompareTo((int)obj.relType);
            }

            /// <summary>
            /// Throws on null or on a non-UnifiedRel argument, because the unboxing cast cannot
            /// fail softly.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((UnifiedRel)obj);
            }

            /// <summary>
            /// The comparer parameter is ignored here as well.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                return this.CompareTo((UnifiedRel)obj);
            }

            /// <summary>
            /// Hashes the fields in the reverse of the comparison order, starting with relType, so
            /// id ends up in the last and most heavily weighted position.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                int num = 0;
                // First step: the accumulator is zero, so this is simply the constant plus
                // relType's integer value.
                num = -1640531527 + ((int)this.relType + (num << 6) + (num >> 2));
                num = -1640531527 + (this.succActId + (num << 6) + (num >> 2));
                num = -1640531527 + (this.predActId + (num << 6) + (num >> 2));
                num = -1640531527 + (this.id + (num << 6) + (num >> 2));
                return num;
            }

            /// <summary>
            /// Delegates to the structural overload; the comparer passed in is discarded there.
            /// </summary>
            public override int GetHashCode()
            {
                return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// The comparer is not used; all four fields must match exactly.
            /// </summary>
            public bool Equals(UnifiedRel obj, System.Collections.IEqualityComparer comp)
            {
                return this.id == obj.id
                    && this.predActId == obj.predActId
                    && this.succActId == obj.succActId
                    && this.relType == obj.relType;
            }

            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                return obj is UnifiedRel other && this.Equals(other, comp);
            }

            /// <summary>
            /// Same rule as the structural overload, so both equality paths always agree.
            /// </summary>
            public bool Equals(UnifiedRel obj)
            {
                return this.id == obj.id
                    && this.predActId == obj.predActId
                    && this.succActId == obj.succActId
                    && this.relType == obj.relType;
            }

            /// <summary>
            /// A null or differently typed object yields false.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is UnifiedRel other && this.Equals(other);
            }
        }

        /// <summary>
        /// One int, _word, is the entire state: ordering, equality and hashing all work on this
        /// word alone, so two descriptors are equal exactly when their type tag and ID both match.
        /// </summary>
        [Struct]
        [Serializable]
        public readonly struct VirtualActivityDesc : IEquatable<VirtualActivityDesc>, System.Collections.IStructuralEquatable, IComparable<VirtualActivityDesc>, IComparable, System.Collections.IStructuralComparable
        {
            /// <summary>
            /// Stores type tag and integer ID in 32 bits.
            /// Top 8 bits for Type, bottom 24 bits for ID.
            /// </summary>
            public int _word { get; }
            /// <summary>
            /// Internal alias that returns the packed word unchanged, with no masking or shifting.
            /// </summary>
            internal int gtm => _word;

            /// <summary>
            /// Compares the packed words as signed ints, so the type tag in the top byte dominates
            /// and the ID decides only within one type: type 1 with ID 900 still sorts after type 0
            /// with ID 5000.
            /// </summary>
            public int CompareTo(VirtualActivityDesc obj)
            {
                int num = this._word;
                int num2 = obj._word;
                if (num > num2)
                {
                    return 1;
                }
                if (num < num2)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Unboxing cast; a null or foreign object throws.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((VirtualActivityDesc)obj);
            }

            /// <summary>
            /// Repeats the typed comparison inline and ignores the comparer.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                VirtualActivityDesc virtualActivityDesc = (VirtualActivityDesc)obj;
                int num = this._word;
                int num2 = virtualActivityDesc._word;
                if (num > num2)
                {
                    return 1;
                }
                if (num < num2)
                {
                    return -1;
                }
                return 0;
            }
            /// <summary>
            /// A single fold step on a zero accumulator, so the hash is the constant plus _word: a
            /// word of 5 hashes to the constant plus 5.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                int num = 0;
                // The cast to int is a no-op, since _word is already an int.
                num = -1640531527 + ((int)this._word + (num << 6) + (num >> 2));
                return num;
            }
            public override int GetHashCode()
            {
                return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }
            /// <summary>
            /// The comparer is not consulted; only the packed words are compared.
            /// </summary>
            public bool Equals(VirtualActivityDesc obj, System.Collections.IEqualityComparer comp)
            {
                return this._word == obj._word;
            }

            /// <summary>
            /// Rejects null and other types before unboxing, so this path never throws.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                if (!(obj is VirtualActivityDesc))
                {
                    return false;
                }
                VirtualActivityDesc virtualActivityDesc = (VirtualActivityDesc)obj;
                return this._word == virtualActivityDesc._word;
            }

            // Simple constructor
            public VirtualActivityDesc(VirtualActivityType virtType, int id)
            {
                // Packs the tag into bits 24 to 31 and ORs the ID into the low bits. With a tag
                // value of 2 and id 5, the word is 2 << 24 = 33554432, OR 5, giving 33554437. The
                // ID must lie in 0..16777215 (0xFFFFFF) for the getters to recover both parts,
                // because larger or negative IDs set bits in the tag byte.
                this._word = ((int)virtType << 24) | id;
            }

            /// <summary>
            /// Get the type of the virtual activity.
            /// </summary>
            public VirtualActivityType Type
            {
                // An arithmetic right shift by 24 recovers the tag. For 33554437 it yields 2,
                // since the ID bits shift out.
                get { return (VirtualActivityType)(this._word >> 24); }
            }

            /// <summary>
            /// Get the virtual activity ID as a normal activity.
            /// </summary>
            public int AsActivity
            {
                // Masks off the tag and keeps the low 24 bits; for 33554437 it returns 5. The
                // multiply by one does not change the value, and Type is not checked, so the
                // caller must already know the tag.
                get { return (int)((this._word & 0xFFFFFF) * 1); }
            }

            /// <summary>
            /// Get the virtual activity ID as an activity lag.
            /// </summary>
            public int AsLag
            {
                // Computes exactly the same masked value as AsActivity; only the name tells the
                // caller how to read the result.
                get { return (int)((this._word & 0xFFFFFF) * 1); }
            }

            /// <summary>
            /// Get the virtual activity ID as a constraint.
            /// </summary>
            public int AsConstraint
            {
                get { return (int)((this._word & 0xFFFFFF) * 1); }
            }

            /// <summary>
            /// Get the virtual activity ID as an external start.
            /// </summary>
            public int AsExternalStart
            {
                get { return (int)((this._word & 0xFFFFFF) * 1); }
            }

            /// <summary>
            /// Get the virtual activity ID as a resume.
            /// </summary>
            public int AsResume
            {
                get { return (int)((this._word & 0xFFFFFF) * 1); }
            }

            /// <summary>
            /// Creates a 'VirtualActivityDesc' object that refers to a normal activity.
            /// </summary>
            /// <param name="id">The activity ID.</param>
            public static VirtualActivityDesc ForActivity(int id)
            {
                // Each For... factory only fixes the tag passed to the constructor, so the 24-bit
                // ID range applies to all of them.
                return new VirtualActivityDesc(VirtualActivityType.Activity, id);
            }

            /// <summary>
            /// Creates a 'VirtualActivityDesc' object that refers to an activity lag.
            /// </summary>
            /// <param name="id">The lag index.</param>
            public static VirtualActivityDesc ForLag(int id)
            {
                return new VirtualActivityDesc(VirtualActivityType.Lag, id);
            }

            /// <summary>
            /// Creates a 'VirtualActivityDesc' object that refers to a calendar or CPM constraint.
            /// </summary>
            /// <param name="id">The constraint ID.</param>
            public static VirtualActivityDesc ForConstraint(int id)
            {
                return new VirtualActivityDesc(VirtualActivityType.Constraint, id);
            }

            /// <summary>
            /// Creates a 'VirtualActivityDesc' object that refers to an external start.
            /// </summary>
            /// <param name="id">The referrer activity ID.</param>
            public static VirtualActivityDesc ForExternalStart(int id)
            {
                return new VirtualActivityDesc(VirtualActivityType.ExternalStart, id);
            }

            /// <summary>
            /// Creates a 'VirtualActivityDesc' object that refers to a resume.
            /// </summary>
            /// <param name="id">The interruption activity ID.</param>
            public static VirtualActivityDesc ForResume(int id)
            {
                return new VirtualActivityDesc(VirtualActivityType.Resume, id);
            }

            /// <summary>
            /// Typed equality compares the packed words, matching CompareTo returning zero.
            /// </summary>
            public bool Equals(VirtualActivityDesc obj)
            {
                return this._word == obj._word;
            }
            /// <summary>
            /// Returns false for null or non-VirtualActivityDesc objects; otherwise it compares
            /// words after unboxing.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is VirtualActivityDesc virtualActivityDesc)
                {
                    VirtualActivityDesc virtualActivityDesc1 = virtualActivityDesc;
                    return this._word == virtualActivityDesc1._word;
                }
                return false;
            }
        }

        [Struct]
        [Serializable]
        public readonly struct VirtualRel : IEquatable<VirtualRel>, System.Collections.IStructuralEquatable, IComparable<VirtualRel>, IComparable, System.Collections.IStructuralComparable
        {
            /// <summary>
            /// First ordering key, compared before globalId; two relations with equal id are then
            /// ordered by globalId.
            /// </summary>
            public int id { get; }

            /// <summary>
            /// Second ordering key, and part of equality and the hash like the other fields.
            /// </summary>
            public int globalId { get; }

            public int predActId { get; }

            public int succActId { get; }

            public RelationshipType relType { get; }

            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(VirtualRel))]
            public VirtualRel(int id, int globalId, int predActId, int succActId, RelationshipType relType)
            {
                this.id = id;
                this.globalId = globalId;
                this.predActId = predActId;
                this.succActId = succActId;
                this.relType = relType;
            }

            public override string ToString()
            {
                var format = new PrintfFormat<FSharpFunc<VirtualRel, string>, Unit, string, string, VirtualRel>("%+A");
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<VirtualRel, string>>(format).Invoke(this);
            }

            /// <summary>
            /// Lexicographic order over id, globalId, predActId, succActId and relType, in that
            /// order.
            /// </summary>
            public int CompareTo(VirtualRel obj)
            {
                int result = this.id.CompareTo(obj.id);
                if (result != 0)
                {
                    return result;
                }
                // Consulted only when the ids tie.
                result = this.globalId.CompareTo(obj.globalId);
                if (result != 0)
                {
                    return result;
                }
                result = this.predActId.CompareTo(obj.predActId);
                if (result != 0)
                {
                    return result;
                }
                result = this.succActId.CompareTo(obj.succActId);
                if (result != 0)
                {
                    return result;
                }
                // The final tie-break on the enum's numeric value; zero here means all five fields
                // match, which agrees with Equals.
                return ((int)this.relType).CompareTo((int)obj.relType);
            }

            public int CompareTo(object obj)
            {
                return this.CompareTo((VirtualRel)obj);
            }

            /// <summary>
            /// The comparer argument is ignored, just as in the other structs.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                return this.CompareTo((VirtualRel)obj);
            }

            /// <summary>
            /// Hashes in reverse field order, from relType through to id, so each earlier field has
            /// been shifted and mixed by the steps that follow it.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + ((int)this.relType + (num << 6) + (num >> 2));
                num = -1640531527 + (this.succActId + (num << 6) + (num >> 2));
                num = -1640531527 + (this.predActId + (num << 6) + (num >> 2));
                num = -1640531527 + (this.globalId + (num << 6) + (num >> 2));
                num = -1640531527 + (this.id + (num << 6) + (num >> 2));
                return num;
            }

            public override int GetHashCode()
            {
                return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Exact match on all five fields; the comparer goes unused.
            /// </summary>
            public bool Equals(VirtualRel obj, System.Collections.IEqualityComparer comp)
            {
                return this.id == obj.id
                    && this.globalId == obj.globalId
                    && this.predActId == obj.predActId
                    && this.succActId == obj.succActId
                    && this.relType == obj.relType;
            }

            /// <summary>
            /// Returns false for null or foreign types before delegating.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                return obj is VirtualRel other && this.Equals(other, comp);
            }

            public bool Equals(VirtualRel obj)
            {
                return this.id == obj.id
                    && this.globalId == obj.globalId
                    && this.predActId == obj.predActId
                    && this.succActId == obj.succActId
                    && this.relType == obj.relType;
            }

            /// <summary>
            /// Unboxes a matching object and applies the five-field comparison.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is VirtualRel other && this.Equals(other);
            }
        }
        [Serializable]
        public sealed partial class VirtualNetwork : IEquatable<VirtualNetwork>, System.Collections.IStructuralEquatable
        {
            /// <summary>
            /// Stores the network's VirtualRel records. Being readonly, the array reference cannot
            /// be reassigned after construction, but the field does not stop TypedIndexArray's own
            /// contents from changing.
            /// </summary>
            internal readonly TypedIndexArray<VirtualRel> relsArray;

            /// <summary>
            /// Gets the number of activities in the base project (i.e. the second
            /// lower bound to the minimum virtual activity count).
            /// </summary>
            public int numActivities => _numActivities;

            /// <summary>
            /// Gets the number of relationships in the base project.
            /// </summary>
            public int numRelationships => _numRelationships;


            /// <summary>
            /// Gets the description of each virtual activity in the network.
            /// </summary>
            public TypedIndexArray<VirtualActivityDesc> activityDescriptions => _activityDescriptions;

            /// <summary>
            /// If this VAN has been constructed "backwards", gets the virtual ID of each virtual activity
            /// in the order of construction of the VAN: i.e. [| 0..this.numActivities |]
            /// </summary>
            public TypedIndexArray<int> activityVirtualIds => _activityVirtualIds;
            /// <summary>
            /// Gets the 'RelsHandle' for each predecessor relationship list in the network.
            /// </summary>
            public TypedIndexArray<RelsHandle> predHandles => _predHandles;
        }
    }
}
