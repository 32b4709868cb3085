/*
 * Defines small immutable value types for Gantt rows: a tagged row kind, a directory entry
 * combining a row kind with two integer indexes, a three-case uniqueness marker relative to a
 * path, and a per-activity record of row and arrow numbers. The first three types implement
 * equality, hashing and ordering by hand over their own fields. This lets them serve as dictionary
 * keys and sort keys. For each of them, Equals and GetHashCode look at the same fields, so equal
 * values hash alike.
 */
using System;
using System.Collections;

namespace Da.Arrows
{
    public static partial class Core
    {
        public readonly partial struct GanttRowType : IEquatable<GanttRowType>, IStructuralEquatable, IComparable<GanttRowType>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Tag 1 means activity; the struct's default value has tag 0, which reads as a
            /// project.
            /// </summary>
            internal GanttRowType(int _tag)
            {
                this._tag = _tag;
            }

            public bool IsActivity => Tag == 1;

            public int Tag => _tag;

            /// <summary>
            /// Any tag other than 1, including the default 0, prints as "Project".
            /// </summary>
            public override string ToString() => IsActivity ? "Activity" : "Project";

            public int CompareTo(GanttRowType obj)
            {
                // Orders by raw tag difference, so tag 1 against tag 0 returns 1 and activities
                // sort after tag-0 rows.
                return _tag == obj._tag ? 0 : _tag - obj._tag;
            }

            public int CompareTo(object obj)
            {
                // Unboxing throws InvalidCastException for another type, and
                // NullReferenceException for null.
                return CompareTo((GanttRowType)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                // The comparer is ignored because the only state is one int tag.
                return CompareTo((GanttRowType)obj);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                // The tag itself is the hash, matching Equals, which compares only the tag.
                return _tag;
            }

            public override int GetHashCode()
            {
                return _tag;
            }

            public bool Equals(GanttRowType obj, IEqualityComparer comp)
            {
                return _tag == obj._tag;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // Null or a value of another type returns false instead of throwing.
                return obj is GanttRowType other && Equals(other, comp);
            }

            public bool Equals(GanttRowType obj)
            {
                return _tag == obj._tag;
            }

            public override bool Equals(object obj)
            {
                return obj is GanttRowType other && Equals(other);
            }
        }

        [Serializable]
        public readonly struct GanttRowDirectoryInfo : IEquatable<GanttRowDirectoryInfo>, IStructuralEquatable, IComparable<GanttRowDirectoryInfo>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Fields are readonly and internal, so code in the assembly reads them directly while
            /// other callers use the lowercase properties.
            /// </summary>
            internal readonly GanttRowType _rowType;
            internal readonly int _pathIdx;
            internal readonly int _rowDetailIdx;

            public GanttRowDirectoryInfo(GanttRowType rowType, int pathIdx, int rowDetailIdx)
            {
                _rowType = rowType;
                _pathIdx = pathIdx;
                _rowDetailIdx = rowDetailIdx;
            }

            public GanttRowType rowType => _rowType;

            public int pathIdx => _pathIdx;

            public int rowDetailIdx => _rowDetailIdx;

            public override string ToString()
            {
                // Produces a multi-line brace block, one field per line.
                return $"{{ rowType = {rowType}\n  pathIdx = {pathIdx}\n  rowDetailIdx = {rowDetailIdx} }}";
            }

            public int CompareTo(GanttRowDirectoryInfo obj)
            {
                // Passing null is harmless, because GanttRowType's comparison never uses the
                // comparer.
                return CompareTo(obj, null);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((GanttRowDirectoryInfo)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                return CompareTo((GanttRowDirectoryInfo)obj, comp);
            }

            private int CompareTo(GanttRowDirectoryInfo other, IComparer comp)
            {
                // Lexicographic order: rowType, then pathIdx, then rowDetailIdx. Example: (tag 1,
                // 2, 5) against (tag 1, 3, 0) ties on rowType, then 2 < 3 returns negative, and
                // rowDetailIdx is never consulted.
                int result = _rowType.CompareTo(other._rowType, comp);
                if (result != 0)
                    return result;
                result = _pathIdx.CompareTo(other._pathIdx);
                if (result != 0)
                    return result;
                return _rowDetailIdx.CompareTo(other._rowDetailIdx);
            }

            private static int Mix(int hash, int value)
            {
                // Folds value into the running hash with shifted copies of the hash plus a fixed
                // constant. Example: Mix(0, 5) = -1640531527 + 5 + 0 = -1640531522.
                return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                // Fields are mixed in reverse declaration order from a zero seed, so swapping
                // pathIdx and rowDetailIdx values changes the hash.
                hash = Mix(hash, _rowDetailIdx);
                hash = Mix(hash, _pathIdx);
                hash = Mix(hash, _rowType.GetHashCode(comp));
                return hash;
            }

            public override int GetHashCode()
            {
                // The private default comparer is passed only to satisfy the signature;
                // GanttRowType's hash ignores it.
                return GetHashCode(EqualityComparer.Default);
            }

            public bool Equals(GanttRowDirectoryInfo obj, IEqualityComparer comp)
            {
                // Only the row type receives the comparer; the two indexes are plain int
                // comparisons.
                return _rowType.Equals(obj._rowType, comp)
                    && _pathIdx == obj._pathIdx
                    && _rowDetailIdx == obj._rowDetailIdx;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is GanttRowDirectoryInfo other && Equals(other, comp);
            }

            public bool Equals(GanttRowDirectoryInfo obj)
            {
                return _rowType.Equals(obj._rowType)
                    && _pathIdx == obj._pathIdx
                    && _rowDetailIdx == obj._rowDetailIdx;
            }

            public override bool Equals(object obj)
            {
                return obj is GanttRowDirectoryInfo other && Equals(other);
            }

            /// <summary>
            /// A minimal IEqualityComparer built on object.Equals and GetHashCode, with null
            /// hashing to 0.
            /// </summary>
            private sealed class EqualityComparer : IEqualityComparer
            {
                public static readonly EqualityComparer Default = new EqualityComparer();

                /// <summary>
                /// 'new' is needed because this instance method has the same signature as the
                /// inherited static object.Equals(object, object).
                /// </summary>
                public new bool Equals(object x, object y) => object.Equals(x, y);

                public int GetHashCode(object obj) => obj?.GetHashCode() ?? 0;
            }
        }

        [Serializable]
        public readonly struct UniquenessToPath : IEquatable<UniquenessToPath>, IStructuralEquatable, IComparable<UniquenessToPath>, IComparable, IStructuralComparable
        {
            internal readonly bool _isStart;
            internal readonly bool _isFinish;
            internal readonly int _tag;

            /// <summary>
            /// Used for the flagless cases, so both flags are false there.
            /// </summary>
            internal UniquenessToPath(int _tag) : this(_tag, false, false)
            {
            }

            private UniquenessToPath(int _tag, bool _isStart, bool _isFinish)
            {
                this._tag = _tag;
                this._isStart = _isStart;
                this._isFinish = _isFinish;
            }

            public static UniquenessToPath NotUnique => new UniquenessToPath(0);

            public bool IsNotUnique => Tag == 0;

            public static UniquenessToPath NewBoundaryOfUniqueSegment(bool _isStart, bool _isFinish)
            {
                return new UniquenessToPath(1, _isStart, _isFinish);
            }

            /// <summary>
            /// Only tag 1 carries meaningful start/finish flags; equality, ordering and hashing
            /// ignore the flags for other tags.
            /// </summary>
            public bool IsBoundaryOfUniqueSegment => Tag == 1;

            public static UniquenessToPath InteriorOfUniqueSegment => new UniquenessToPath(2);

            public bool IsInteriorOfUniqueSegment => Tag == 2;

            public bool isStart => _isStart;

            public bool isFinish => _isFinish;

            public int Tag => _tag;

            /// <summary>
            /// True for both boundary and interior cases, and for any non-zero tag.
            /// </summary>
            public bool IsUnique => Tag != 0;

            public override string ToString()
            {
                switch (Tag)
                {
                    case 0:
                        return "NotUnique";
                    case 1:
                        return $"BoundaryOfUniqueSegment ({(_isStart ? "true" : "false")}, {(_isFinish ? "true" : "false")})";
                    // Covers tag 2 and any other tag besides 0 and 1.
                    default:
                        return "InteriorOfUniqueSegment";
                }
            }

            private static int CompareFlags(bool left, bool right)
            {
                // Maps false/true to 0/1, so the result is -1, 0 or 1 and false sorts first.
                return (left ? 1 : 0) - (right ? 1 : 0);
            }

            public int CompareTo(UniquenessToPath obj)
            {
                // Tags decide first, so NotUnique < Boundary < Interior. The flags only break ties
                // between two boundaries, isStart before isFinish. Example: Boundary(false, true)
                // against Boundary(true, false) returns -1 at the isStart step.
                if (_tag != obj._tag)
                    return _tag - obj._tag;
                if (Tag != 1)
                    return 0;
                int result = CompareFlags(_isStart, obj._isStart);
                if (result != 0)
                    return result;
                return CompareFlags(_isFinish, obj._isFinish);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((UniquenessToPath)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                return CompareTo((UniquenessToPath)obj);
            }

            private static int Mix(int hash, int value)
            {
                return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                // Boundaries hash from seed 1, mixing isFinish then isStart, so the four flag
                // combinations get distinct inputs. Other cases hash to their tag alone.
                if (Tag == 1)
                {
                    int hash = 1;
                    hash = Mix(hash, _isFinish ? 1 : 0);
                    hash = Mix(hash, _isStart ? 1 : 0);
                    return hash;
                }
                return _tag;
            }

            public override int GetHashCode()
            {
                // Null is fine because the comparer parameter is never read.
                return GetHashCode(null);
            }

            public bool Equals(UniquenessToPath obj, IEqualityComparer comp)
            {
                // The comparer is irrelevant here, since all state is a tag and two bools.
                return Equals(obj);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is UniquenessToPath other && Equals(other, comp);
            }

            public bool Equals(UniquenessToPath obj)
            {
                if (_tag != obj._tag)
                    return false;
                // Flags are compared only for boundaries, matching CompareTo and GetHashCode. Two
                // NotUnique values are equal whatever their stored flags.
                if (Tag == 1)
                    return _isStart == obj._isStart && _isFinish == obj._isFinish;
                return true;
            }

            public override bool Equals(object obj)
            {
                return obj is UniquenessToPath other && Equals(other);
            }
        }

        [Serializable]
        public readonly partial struct ActivityRowDetailInfo : IEquatable<ActivityRowDetailInfo>, IStructuralEquatable, IComparable<ActivityRowDetailInfo>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// As in the other structs, the fields are internal readonly and mirrored by the
            /// lowercase read-only properties below.
            /// </summary>
            internal readonly int _actId;
            internal readonly int _prevInstanceRow;
            internal readonly int _predRow;
            internal readonly int _predRel;
            internal readonly int _succRow;
            internal readonly int _succRel;
            internal readonly int _arrowOffset;
            internal readonly int _numArrows;
            /// <summary>
            /// Equality of this marker ignores the start/finish flags unless it is a segment
            /// boundary.
            /// </summary>
            internal readonly UniquenessToPath _uniqueness;

            public int actId => _actId;

            public int prevInstanceRow => _prevInstanceRow;

            public int predRow => _predRow;

            public int predRel => _predRel;

            public int succRow => _succRow;

            public int succRel => _succRel;

            public int arrowOffset => _arrowOffset;

            public int numArrows => _numArrows;

            public UniquenessToPath uniqueness => _uniqueness;
        }
    }
}
