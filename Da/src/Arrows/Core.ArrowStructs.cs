/*
 * Defines small immutable value types for progress arrows of activities and relationships, the
 * Offset pair an arrow yields, and index ranges that locate a run of arrows in a shared array.
 * Each arrow packs its type, six flag bits and an id into one int, and keeps x1, x2 and a
 * working-time offset beside it. Its Offset pairs that working offset with the span x2 - x1. An
 * ActivityProgressArrows value holds only a start index and a count, and GetArrowSlice turns it
 * into a view over an arrow array, so that array must be filled before slices are read. The types
 * compare field by field in a fixed order, consistent with their Equals.
 */
using System;
using System.Collections;

namespace Da.Arrows;

public static partial class Core {
    public readonly partial struct Offset : IEquatable<Offset>, IStructuralEquatable, IComparable<Offset>, IComparable, IStructuralComparable {
        public int working => this._working;
        public int total => this._total;

        public Offset(int working, int total) {
            this._working = working;
            this._total = total;
        }

        /// <summary>
        /// Derived rather than stored: with working 5 and total 8 this gives 3.
        /// </summary>
        public int nonworking => this.total - this.working;

        /// Represents the zero Offset.
        public static Offset Zero => new Offset(0, 0);
        /// Represents the maximum possible Offset.
        public static Offset MaxValue => new Offset(Int32.MaxValue, Int32.MaxValue);

        /// <summary>
        /// The embedded newline makes the text span two lines.
        /// </summary>
        public override string ToString() => $"{{ working = {this.working}\n  total = {this.total} }}";

        /// <summary>
        /// Orders by working first, and by total only on a tie, so (3, 10) sorts before (3, 12) and
        /// (2, 50) sorts before both.
        /// </summary>
        public int CompareTo(Offset other) {
            int result = this._working.CompareTo(other.working);
            if (result != 0) {
                return result;
            }
            return this._total.CompareTo(other.total);
        }

        /// <summary>
        /// The unboxing cast throws InvalidCastException for a non-Offset argument and
        /// NullReferenceException for null.
        /// </summary>
        public int CompareTo(object obj) => this.CompareTo((Offset)obj);

        /// <summary>
        /// The comparer argument is ignored, so structural comparison gives the same order as the
        /// typed CompareTo.
        /// </summary>
        public int CompareTo(object obj, IComparer comp) => this.CompareTo((Offset)obj);

        /// <summary>
        /// Mixes total and then working into a running value by adding each one to shifted copies
        /// of the hash plus a constant; int overflow wraps in the default unchecked context, and
        /// swapping the two fields usually gives a different hash.
        /// </summary>
        public override int GetHashCode() {
            int hash = 0;
            hash = -1640531527 + (this._total + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (this._working + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public int GetHashCode(IEqualityComparer comp) => this.GetHashCode();

        public bool Equals(Offset other) => this._working == other.working && this._total == other.total;

        public bool Equals(object obj, IEqualityComparer comp) => obj is Offset other && this.Equals(other);

        public override bool Equals(object obj) => obj is Offset other && this.Equals(other);
    }

    public readonly struct ActivityProgressArrow : IEquatable<ActivityProgressArrow>, IStructuralEquatable, IComparable<ActivityProgressArrow>, IComparable, IStructuralComparable {
        /// <summary>
        /// Bits 28 and up hold the arrow type, bits 22 to 27 the flags, and bits 0 to 21 the
        /// activity id.
        /// </summary>
        public int _word { get; }
        public int x1 { get; }
        public int x2 { get; }
        public int workingTimeOffset { get; }

        /// <summary>
        /// The id, flags and type are ORed in without masking, so actId must fit in 22 bits and
        /// flags in 6 bits, or they spill into the neighbouring fields. Example: actId 5, type 2
        /// and flags 3 give 0x20000000 | 0x00C00000 | 5 = 0x20C00005.
        /// </summary>
        public ActivityProgressArrow(int actId, ProgressArrowType arrowType, int x1, int x2, int workingTimeOffset, ProgressArrowFlags flags) {
            this._word = (byte)arrowType << 28
                       | (int)flags << 22
                       | actId;

            this.x1 = x1;
            this.x2 = x2;
            this.workingTimeOffset = workingTimeOffset;
        }

        /// <summary>
        /// Keeps the low 22 bits, so 0x20C00005 yields 5.
        /// </summary>
        public int actId =>
            this._word & 0b0000_0000_0011_1111_1111_1111_1111_1111;

        public ProgressArrowType arrowType =>
            (ProgressArrowType)(byte)(this._word >> 28);

        /// <summary>
        /// Reads the type from the same high bits as arrowType and hands it to getArrowCategory.
        /// </summary>
        public ProgressArrowCategory Category =>
            getArrowCategory((ProgressArrowType)(byte)(this._word >> 28));

        /// <summary>
        /// Strict, so an arrow with x1 equal to x2 is not rightward.
        /// </summary>
        public bool IsRight => this.x1 < this.x2;

        /// <summary>
        /// The total is x2 - x1 and is negative for an arrow whose x2 is smaller than x1.
        /// </summary>
        public Offset Offset => new Offset(this.workingTimeOffset, this.x2 - this.x1);

        /// <summary>
        /// Shifts the word down by 22 and keeps six bits, so 0x20C00005 yields 3.
        /// </summary>
        public ProgressArrowFlags Flags =>
            (ProgressArrowFlags)(this._word >> 22 & 0b11_1111);

        /// <summary>
        /// Each of these tests one flag bit in place, with bit 22 as the lowest flag bit and bit 27
        /// as the highest, without unpacking Flags.
        /// </summary>
        public bool IsSynthetic                => (this._word & (1 << 22)) != 0;
        public bool IsPast                     => (this._word & (1 << 23)) != 0;
        public bool IsIrregularActual          => (this._word & (1 << 24)) != 0;
        public bool IsContingentOnStartMode    => (this._word & (1 << 25)) != 0;
        public bool IsContingentOnRemStartMode => (this._word & (1 << 26)) != 0;
        public bool IsVirtualSynthetic         => (this._word & (1 << 27)) != 0;

        /// <summary>
        /// Also true for ActualDur arrows, unlike the relationship version, which accepts only type
        /// 0.
        /// </summary>
        public bool WasActualizedBefore =>
            this.arrowType == 0
            || this.arrowType == ProgressArrowType.ActualDur;

        /// <summary>
        /// The packed word is compared first, so type, flags and id together decide the order
        /// before x1, x2 and the working offset are looked at.
        /// </summary>
        public int CompareTo(ActivityProgressArrow other) {
            int result = this._word.CompareTo(other._word);
            if (result != 0) {
                return result;
            }
            result = this.x1.CompareTo(other.x1);
            if (result != 0) {
                return result;
            }
            result = this.x2.CompareTo(other.x2);
            if (result != 0) {
                return result;
            }
            return this.workingTimeOffset.CompareTo(other.workingTimeOffset);
        }

        public int CompareTo(object obj) => this.CompareTo((ActivityProgressArrow)obj);

        public int CompareTo(object obj, IComparer comp) => this.CompareTo((ActivityProgressArrow)obj);

        /// <summary>
        /// Uses the same mixing as Offset, folding in workingTimeOffset, x2, x1 and the word in
        /// that order.
        /// </summary>
        public override int GetHashCode() {
            int hash = 0;
            hash = -1640531527 + (this.workingTimeOffset + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (this.x2 + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (this.x1 + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (this._word + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public int GetHashCode(IEqualityComparer comp) => this.GetHashCode();

        public bool Equals(ActivityProgressArrow other) =>
            this._word == other._word
            && this.x1 == other.x1
            && this.x2 == other.x2
            && this.workingTimeOffset == other.workingTimeOffset;

        public bool Equals(object obj, IEqualityComparer comp) => obj is ActivityProgressArrow other && this.Equals(other);

        public override bool Equals(object obj) => obj is ActivityProgressArrow other && this.Equals(other);
    }

    public readonly struct RelationshipProgressArrow : IEquatable<RelationshipProgressArrow>, IStructuralEquatable, IComparable<RelationshipProgressArrow>, IComparable, IStructuralComparable {
        public int _word { get; }
        public int x1 { get; }
        public int x2 { get; }
        public int workingTimeOffset { get; }

        /// <summary>
        /// Same packing and limits as the activity arrow: relId must fit in 22 bits and flags in 6
        /// bits.
        /// </summary>
        public RelationshipProgressArrow(int relId, ProgressArrowType arrowType, int x1, int x2, int workingTimeOffset, ProgressArrowFlags flags) {
            this._word = (byte)arrowType << 28
                       | (int)flags << 22
                       | relId;
            this.x1 = x1;
            this.x2 = x2;
            this.workingTimeOffset = workingTimeOffset;
        }

        public int relId =>
            this._word & 0b0000_0000_0011_1111_1111_1111_1111_1111;

        public ProgressArrowType arrowType =>
            (ProgressArrowType)(byte)(this._word >> 28);

        public ProgressArrowCategory Category =>
            getArrowCategory((ProgressArrowType)(byte)(this._word >> 28));

        public bool IsRight => this.x1 < this.x2;

        /// <summary>
        /// Offset.total and OffsetTotal both hold x2 - x1.
        /// </summary>
        public Offset Offset => new Offset(this.workingTimeOffset, this.x2 - this.x1);

        /// <summary>
        /// Gives the span alone, without building an Offset.
        /// </summary>
        public int OffsetTotal => this.x2 - this.x1;

        public ProgressArrowFlags Flags =>
            (ProgressArrowFlags)(this._word >> 22 & 0b11_1111);

        public bool IsSynthetic                => (this._word & (1 << 22)) != 0;
        public bool IsPast                     => (this._word & (1 << 23)) != 0;
        public bool IsIrregularActual          => (this._word & (1 << 24)) != 0;
        public bool IsContingentOnStartMode    => (this._word & (1 << 25)) != 0;
        public bool IsContingentOnRemStartMode => (this._word & (1 << 26)) != 0;
        public bool IsVirtualSynthetic         => (this._word & (1 << 27)) != 0;

        /// <summary>
        /// Only type 0 counts here.
        /// </summary>
        public bool WasActualizedBefore => this.arrowType == 0;

        /// <summary>
        /// The order is the same as for activity arrows: the word, then x1, x2 and the working
        /// offset.
        /// </summary>
        public int CompareTo(RelationshipProgressArrow other) {
            int result = this._word.CompareTo(other._word);
            if (result != 0) {
                return result;
            }
            result = this.x1.CompareTo(other.x1);
            if (result != 0) {
                return result;
            }
            result = this.x2.CompareTo(other.x2);
            if (result != 0) {
                return result;
            }
            return this.workingTimeOffset.CompareTo(other.workingTimeOffset);
        }

        public int CompareTo(object obj) => this.CompareTo((RelationshipProgressArrow)obj);

        public int CompareTo(object obj, IComparer comp) => this.CompareTo((RelationshipProgressArrow)obj);

        /// <summary>
        /// Folds the fields in the same order as the activity arrow, so two arrows with equal
        /// fields hash alike across the two types.
        /// </summary>
        public override int GetHashCode() {
            int hash = 0;
            hash = -1640531527 + (this.workingTimeOffset + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (this.x2 + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (this.x1 + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (this._word + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public int GetHashCode(IEqualityComparer comp) => this.GetHashCode();

        public bool Equals(RelationshipProgressArrow other) =>
            this._word == other._word
            && this.x1 == other.x1
            && this.x2 == other.x2
            && this.workingTimeOffset == other.workingTimeOffset;

        public bool Equals(object obj, IEqualityComparer comp) => obj is RelationshipProgressArrow other && this.Equals(other);

        public override bool Equals(object obj) => obj is RelationshipProgressArrow other && this.Equals(other);
    }

    /// <summary>
    /// Marks the contiguous run of arrows in a shared array; the value holds no arrows itself.
    /// </summary>
    public readonly struct ActivityProgressArrows : IEquatable<ActivityProgressArrows>, IStructuralEquatable, IComparable<ActivityProgressArrows>, IComparable, IStructuralComparable {
        public int startIdx { get; }
        public int count { get; }

        public ActivityProgressArrows(int startIdx, int count) {
            this.startIdx = startIdx;
            this.count = count;
        }

        public override string ToString() => $"{{ startIdx = {this.startIdx}\n  count = {this.count} }}";

        /// <summary>
        /// Orders ranges by start index first and by count only when the starts are equal.
        /// </summary>
        public int CompareTo(ActivityProgressArrows other) {
            int result = this.startIdx.CompareTo(other.startIdx);
            if (result != 0) {
                return result;
            }
            return this.count.CompareTo(other.count);
        }

        public int CompareTo(object obj) => this.CompareTo((ActivityProgressArrows)obj);

        public int CompareTo(object obj, IComparer comp) => this.CompareTo((ActivityProgressArrows)obj);

        /// <summary>
        /// Folds count and then startIdx into the hash.
        /// </summary>
        public override int GetHashCode() {
            int hash = 0;
            hash = -1640531527 + (this.count + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (this.startIdx + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public int GetHashCode(IEqualityComparer comp) => this.GetHashCode();

        /// <summary>Gets a ReadOnlySpan of ActivityProgressArrow segments from an array.</summary>
        /// <param name="arrows">The source ActivityProgressArrow array (TypedIndexArray).</param>
        /// <returns>A span over the segment.</returns>
        public ReadOnlySpan<ActivityProgressArrow> GetArrowSlice(UtilFs.Collections.TypedIndexArray<ActivityProgressArrow> arrows) {
            // AsSpan does not copy, so the slice sees later writes to the underlying array.
            ReadOnlySpan<ActivityProgressArrow> span = arrows.rawArrayUnsafe.AsSpan();
            // Slice throws ArgumentOutOfRangeException when startIdx or startIdx + count falls
            // outside the array; a count of 0 gives an empty span.
            return span.Slice(this.startIdx, this.count);
        }

        public bool Equals(ActivityProgressArrows other) => this.startIdx == other.startIdx && this.count == other.count;

        public bool Equals(object obj, IEqualityComparer comp) => obj is ActivityProgressArrows other && this.Equals(other);

        public override bool Equals(object obj) => obj is ActivityProgressArrows other && this.Equals(other);
    }

    public readonly partial struct RelationshipProgressArrows : IEquatable<RelationshipProgressArrows>, IStructuralEquatable, IComparable<RelationshipProgressArrows>, IComparable, IStructuralComparable {
        public int startIdx { get; }
        public int count { get; }

        public RelationshipProgressArrows(int startIdx, int count) {
            this.startIdx = startIdx;
            this.count = count;
        }

        public override string ToString() => $"{{ startIdx = {this.startIdx}\n  count = {this.count} }}";

        public int CompareTo(RelationshipProgressArrows other) {
            int result = this.startIdx.CompareTo(other.startIdx);
            if (result != 0) {
                return result;
            }
            return this.count.CompareTo(other.count);
        }

        /// <summary>
        /// As with the other types, a wrong boxed type throws InvalidCastException and null throws
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(object obj) => this.CompareTo((RelationshipProgressArrows)obj);
    }
}
