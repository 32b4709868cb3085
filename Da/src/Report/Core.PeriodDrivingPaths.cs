/*
 * Describes path counts and path fragment data for a period summary. NumPaths is a count that
 * becomes an overflow value when an addition leaves the int range. The two classes hold path
 * fragments with their totals, and the second class pairs two instances of the first under start
 * and halfStep. Each type implements equality, ordering and hashing over its fields in a fixed
 * order. The overloads that take an IComparer or IEqualityComparer pass that comparer down to the
 * nested fields and arrays, and ToString renders values with the F# structural %+A printer.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Da.Report;

public static partial class Core {
    public readonly partial struct NumPaths :
        IEquatable<NumPaths>, IStructuralEquatable, IComparable<NumPaths>, IComparable, IStructuralComparable {

        /// <summary>
        /// Sets only the tag, so item keeps its default of zero. Equals and GetHashCode ignore item
        /// whenever the tag is non-zero.
        /// </summary>
        internal NumPaths(int _tag) {
            this._tag = _tag;
        }

        public int Tag => _tag;
        /// <summary>
        /// Tag 1 marks overflow. Tag 0 marks a plain count held in item, which is the only case in
        /// which + and CompareTo read item.
        /// </summary>
        public bool IsOverflow => Tag == 1;
        public int Item => item;

        /// <summary>
        /// Maps overflow to int.MaxValue so callers can use the count as an int. A real count of
        /// exactly int.MaxValue therefore reads the same as overflow.
        /// </summary>
        public int GetOrMaxValue => IsOverflow ? int.MaxValue : item;

        /// <summary>
        /// Adds two counts and carries overflow forward: if either operand has a non-zero tag, the
        /// result is Overflow. Otherwise the addition is checked, so 2147483647 + 1 throws
        /// OverflowException. The catch turns that into Overflow instead of letting the sum wrap to
        /// a negative count.
        /// </summary>
        public static NumPaths operator +(NumPaths num1, NumPaths num2) {
            if (num1.Tag != 0 || num2.Tag != 0) {
                return Overflow;
            }
            try {
                return NewNum(checked(num1.item + num2.item));
            } catch (OverflowException) {
                return Overflow;
            }
        }

        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<NumPaths, string>>(
                new PrintfFormat<FSharpFunc<NumPaths, string>, Unit, string, string, NumPaths>("%+A")).Invoke(this);

        /// <summary>
        /// Orders by tag first, so a count sorts before overflow (0 - 1 = -1). Two counts compare
        /// by value, and two values that share a non-zero tag compare equal.
        /// </summary>
        public int CompareTo(NumPaths obj) {
            if (_tag != obj._tag) {
                return _tag - obj._tag;
            }
            return Tag == 0 ? item.CompareTo(obj.item) : 0;
        }

        public int CompareTo(object obj) => CompareTo((NumPaths)obj);

        /// <summary>
        /// The supplied comparer is ignored because NumPaths has no nested fields that could use
        /// it.
        /// </summary>
        public int CompareTo(object obj, IComparer comp) => CompareTo((NumPaths)obj);

        /// <summary>
        /// Keeps the hash consistent with Equals: a count hashes from its value, and any other tag
        /// hashes to the tag alone because item is not compared in that case. The unchecked block
        /// lets the constant plus the value wrap instead of throwing.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) =>
            Tag == 0 ? unchecked(-1640531527 + item) : _tag;

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(NumPaths obj) =>
            _tag == obj._tag && (Tag != 0 || item == obj.item);

        public bool Equals(NumPaths obj, IEqualityComparer comp) => Equals(obj);

        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is NumPaths other && Equals(other, comp);

        public override bool Equals(object obj) =>
            obj is NumPaths other && Equals(other);
    }

    [Serializable]
    public sealed class PeriodSummaryDrivingPathsInfo :
        IEquatable<PeriodSummaryDrivingPathsInfo>, IStructuralEquatable,
        IComparable<PeriodSummaryDrivingPathsInfo>, IComparable, IStructuralComparable {

        public bool useBeforeNames { get; }
        public int numPrimaryPathFragments { get; }
        public PathFragment<string, string>[][] pathFragments { get; }
        public NumPaths totalPaths { get; }

        public PeriodSummaryDrivingPathsInfo(
            bool useBeforeNames,
            int numPrimaryPathFragments,
            PathFragment<string, string>[][] pathFragments,
            NumPaths totalPaths) {
            this.useBeforeNames = useBeforeNames;
            this.numPrimaryPathFragments = numPrimaryPathFragments;
            this.pathFragments = pathFragments;
            this.totalPaths = totalPaths;
        }

        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PeriodSummaryDrivingPathsInfo, string>>(
                new PrintfFormat<FSharpFunc<PeriodSummaryDrivingPathsInfo, string>, Unit, string, string, PeriodSummaryDrivingPathsInfo>("%+A")).Invoke(this);

        /// <summary>
        /// Orders field by field: useBeforeNames (false before true), then numPrimaryPathFragments,
        /// then pathFragments using the given comparer, then totalPaths. A null other sorts below
        /// this instance.
        /// </summary>
        private int Compare(PeriodSummaryDrivingPathsInfo other, IComparer comp) {
            if (other == null) {
                return 1;
            }
            int result = (useBeforeNames ? 1 : 0) - (other.useBeforeNames ? 1 : 0);
            if (result != 0) {
                return result;
            }
            result = numPrimaryPathFragments.CompareTo(other.numPrimaryPathFragments);
            if (result != 0) {
                return result;
            }
            result = LanguagePrimitives.GenericComparisonWithComparer(comp, pathFragments, other.pathFragments);
            if (result != 0) {
                return result;
            }
            return totalPaths.CompareTo((object)other.totalPaths, comp);
        }

        public int CompareTo(PeriodSummaryDrivingPathsInfo obj) => Compare(obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo((PeriodSummaryDrivingPathsInfo)obj);

        public int CompareTo(object obj, IComparer comp) => Compare((PeriodSummaryDrivingPathsInfo)obj, comp);

        public int GetHashCode(IEqualityComparer comp) {
            unchecked {
                int hash = 0;
                // Each step folds one field into the running hash as constant + (field hash +
                // (hash << 6) + (hash >> 2)), and unchecked lets overflow wrap. Fields are folded
                // in the reverse of the comparison order. Because hash starts at 0, the first step
                // is the constant plus the totalPaths hash.
                hash = -1640531527 + (totalPaths.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.GenericHashWithComparer(comp, pathFragments) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (numPrimaryPathFragments + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((useBeforeNames ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                return hash;
            }
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(PeriodSummaryDrivingPathsInfo obj, IEqualityComparer comp) =>
            obj != null
            && useBeforeNames == obj.useBeforeNames
            && numPrimaryPathFragments == obj.numPrimaryPathFragments
            && LanguagePrimitives.GenericEqualityWithComparer(comp, pathFragments, obj.pathFragments)
            && totalPaths.Equals(obj.totalPaths, comp);

        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is PeriodSummaryDrivingPathsInfo other && Equals(other, comp);

        /// <summary>
        /// Unlike the comparer overload, this compares pathFragments with F# default structural
        /// equality, element by element across the jagged array.
        /// </summary>
        public bool Equals(PeriodSummaryDrivingPathsInfo obj) =>
            obj != null
            && useBeforeNames == obj.useBeforeNames
            && numPrimaryPathFragments == obj.numPrimaryPathFragments
            && LanguagePrimitives.GenericEqualityER(pathFragments, obj.pathFragments)
            && totalPaths.Equals(obj.totalPaths);

        public override bool Equals(object obj) =>
            obj is PeriodSummaryDrivingPathsInfo other && Equals(other);
    }

    [Serializable]
    public sealed class PeriodSummaryDrivingPaths :
        IEquatable<PeriodSummaryDrivingPaths>, IStructuralEquatable,
        IComparable<PeriodSummaryDrivingPaths>, IComparable, IStructuralComparable {

        public PeriodSummaryDrivingPathsInfo start { get; }
        public PeriodSummaryDrivingPathsInfo halfStep { get; }

        public PeriodSummaryDrivingPaths(PeriodSummaryDrivingPathsInfo start, PeriodSummaryDrivingPathsInfo halfStep) {
            this.start = start;
            this.halfStep = halfStep;
        }

        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PeriodSummaryDrivingPaths, string>>(
                new PrintfFormat<FSharpFunc<PeriodSummaryDrivingPaths, string>, Unit, string, string, PeriodSummaryDrivingPaths>("%+A")).Invoke(this);

        /// <summary>
        /// Orders by start and then by halfStep, passing the comparer through to each
        /// PeriodSummaryDrivingPathsInfo. A null other sorts below this instance.
        /// </summary>
        private int Compare(PeriodSummaryDrivingPaths other, IComparer comp) {
            if (other == null) {
                return 1;
            }
            int result = start.CompareTo((object)other.start, comp);
            if (result != 0) {
                return result;
            }
            return halfStep.CompareTo((object)other.halfStep, comp);
        }

        public int CompareTo(PeriodSummaryDrivingPaths obj) => Compare(obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo((PeriodSummaryDrivingPaths)obj);

        public int CompareTo(object obj, IComparer comp) => Compare((PeriodSummaryDrivingPaths)obj, comp);

        public int GetHashCode(IEqualityComparer comp) {
            unchecked {
                int hash = 0;
                // Uses the same mixing step as PeriodSummaryDrivingPathsInfo, folding in halfStep
                // before start.
                hash = -1640531527 + (halfStep.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (start.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                return hash;
            }
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(PeriodSummaryDrivingPaths obj, IEqualityComparer comp) =>
            obj != null && start.Equals(obj.start, comp) && halfStep.Equals(obj.halfStep, comp);

        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is PeriodSummaryDrivingPaths other && Equals(other, comp);

        /// <summary>
        /// Delegates to the Equals of each field type, and a null argument gives false.
        /// </summary>
        public bool Equals(PeriodSummaryDrivingPaths obj) =>
            obj != null && start.Equals(obj.start) && halfStep.Equals(obj.halfStep);

        public override bool Equals(object obj) =>
            obj is PeriodSummaryDrivingPaths other && Equals(other);
    }
}
