/*
 * Defines three closed sets of cases: Lookahead periods with display labels, the eight
 * ArrowDetailColumns cases, and the ActivityRowRole struct whose cases carry integer payloads.
 * Each value holds an integer tag, and equality, ordering and hashing on ArrowDetailColumns work
 * on that tag alone. ArrowDetailColumns hands out one shared instance per case, so callers never
 * build new ones. ActivityRowRole keeps every case's payload in the same three int fields and
 * zeroes the fields a case does not use. The ToString and debugger text of ArrowDetailColumns and
 * ActivityRowRole come from FSharp.Core's structured "%A" formatting.
 */
using Microsoft.FSharp.Core;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Da.Arrows;

public static partial class Core
{
    public sealed partial class Lookahead : IEquatable<Lookahead>, System.Collections.IStructuralEquatable, IComparable<Lookahead>, IComparable, System.Collections.IStructuralComparable
    {
        /// <summary>
        /// Maps the tag to a fixed English label, from "Two Weeks" for tag 0 up to "Five Years" for
        /// tag 7.
        /// </summary>
        public override string ToString()
        {
            switch (Tag)
            {
                case 0:
                // Any tag outside 1 to 7 also falls here, so an unexpected tag prints as "Two
                // Weeks" rather than throwing.
                default:
                    return "Two Weeks";
                case 1:
                    return "One Month";
                case 2:
                    return "Two Months";
                case 3:
                    return "Three Months";
                case 4:
                    return "Six Months";
                case 5:
                    return "One Year";
                case 6:
                    return "Two Years";
                case 7:
                    return "Five Years";
            }
        }

        /// <summary>
        /// Two Lookahead values are equal exactly when their tags match; a null argument compared
        /// against an instance gives false.
        /// </summary>
        public bool Equals(Lookahead? obj)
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
        /// Any argument that is not a Lookahead, null included, compares unequal.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            if (obj is Lookahead y)
            {
                return Equals(y);
            }

            return false;
        }
    }

    [CompilationMapping(SourceConstructFlags.SumType)]
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public sealed class ArrowDetailColumns : IEquatable<ArrowDetailColumns>, System.Collections.IStructuralEquatable, IComparable<ArrowDetailColumns>, IComparable, System.Collections.IStructuralComparable
    {
        /// <summary>
        /// Case number from 0 (On) to 7 (ImpactfulSize); every comparison, hash and Is check below
        /// reads only this value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        /// <summary>
        /// One shared instance per case, built once at type load; each public case property returns
        /// one of these, so the same case is always the same object.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ArrowDetailColumns _unique_On = new ArrowDetailColumns(0);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ArrowDetailColumns _unique_Description = new ArrowDetailColumns(1);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ArrowDetailColumns _unique_Arrow = new ArrowDetailColumns(2);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ArrowDetailColumns _unique_ArrowStart = new ArrowDetailColumns(3);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ArrowDetailColumns _unique_ArrowEnd = new ArrowDetailColumns(4);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ArrowDetailColumns _unique_ArrowSize = new ArrowDetailColumns(5);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ArrowDetailColumns _unique_ImpactType = new ArrowDetailColumns(6);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ArrowDetailColumns _unique_ImpactfulSize = new ArrowDetailColumns(7);

        /// <summary>
        /// Internal so only the eight static instances above are created with valid tags 0 to 7.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ArrowDetailColumns))]
        [DebuggerNonUserCode]
        internal ArrowDetailColumns(int _tag)
        {
            this._tag = _tag;
        }

        /// <summary>
        /// Returns the shared instance rather than a new one, so ReferenceEquals holds between any
        /// two uses of On as well as tag equality.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static ArrowDetailColumns On
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerNonUserCode]
            get
            {
                return _unique_On;
            }
        }

        /// <summary>
        /// Tests the tag, so it works the same on any instance carrying tag 0, not only the shared
        /// one.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsOn
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 0;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static ArrowDetailColumns Description
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerNonUserCode]
            get
            {
                return _unique_Description;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsDescription
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 1;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static ArrowDetailColumns Arrow
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            [DebuggerNonUserCode]
            get
            {
                return _unique_Arrow;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsArrow
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 2;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static ArrowDetailColumns ArrowStart
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            [DebuggerNonUserCode]
            get
            {
                return _unique_ArrowStart;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsArrowStart
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 3;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static ArrowDetailColumns ArrowEnd
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            [DebuggerNonUserCode]
            get
            {
                return _unique_ArrowEnd;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsArrowEnd
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 4;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static ArrowDetailColumns ArrowSize
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            [DebuggerNonUserCode]
            get
            {
                return _unique_ArrowSize;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsArrowSize
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 5;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static ArrowDetailColumns ImpactType
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
            [DebuggerNonUserCode]
            get
            {
                return _unique_ImpactType;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsImpactType
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 6;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static ArrowDetailColumns ImpactfulSize
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
            [DebuggerNonUserCode]
            get
            {
                return _unique_ImpactfulSize;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsImpactfulSize
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 7;
            }
        }

        /// <summary>
        /// Public view of the case number, which callers can switch on instead of chaining the Is
        /// properties.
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

        /// <summary>
        /// Supplies the DebuggerDisplay text through FSharp.Core's "%A" formatting.
        /// </summary>
        [DebuggerNonUserCode]
        [SpecialName]
        internal object __DebugDisplay()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ArrowDetailColumns, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        /// <summary>
        /// Formats with FSharp.Core's "%+A", which prints the case name, for example "ArrowStart"
        /// for tag 3.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ArrowDetailColumns, string>, Unit, string, string, ArrowDetailColumns>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders cases by their declared position, returning the tag difference rather than just
        /// -1, 0 or 1.
        /// </summary>
        public int CompareTo(ArrowDetailColumns obj)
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

                    // For example, On (0) against ImpactfulSize (7) gives 0 - 7 = -7, and ArrowEnd
                    // (4) against Description (1) gives 3; callers should rely only on the sign.
                    return tag - tag2;
                }

                // A non-null instance sorts after null.
                return 1;
            }

            if (obj != null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// The plain cast means a non-ArrowDetailColumns argument throws InvalidCastException,
        /// while null becomes a null ArrowDetailColumns and gives 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((ArrowDetailColumns)obj);
        }

        /// <summary>
        /// Structural comparison with the same tag-difference ordering as
        /// CompareTo(ArrowDetailColumns).
        /// </summary>
        public int CompareTo(object obj, System.Collections.IComparer comp)
        {
            if (obj is ArrowDetailColumns y)
            {
                if (this != null)
                {
                    if ((ArrowDetailColumns)obj != null)
                    {
                        int tag = _tag;
                        int tag2 = y._tag;
                        if (tag == tag2)
                        {
                            return 0;
                        }

                        return tag - tag2;
                    }

                    return 1;
                }

                if ((ArrowDetailColumns)obj != null)
                {
                    return -1;
                }

                return 0;
            }

            // Reached for any argument of another type and also for null, because the type test
            // above fails on null.
            throw new ArgumentException("expected another Core.ArrowDetailColumns", "obj");
        }

        /// <summary>
        /// The hash is the tag itself, so the eight cases hash to 0 through 7 and equal cases
        /// always share a hash.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp)
        {
            if (this != null)
            {
                return _tag;
            }

            return 0;
        }

        /// <summary>
        /// Routes through the structural overload with FSharp.Core's generic equality comparer,
        /// giving the same tag value.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Structural equality by tag; it gives the same result as Equals(ArrowDetailColumns).
        /// </summary>
        public bool Equals(ArrowDetailColumns obj, System.Collections.IEqualityComparer comp)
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
        /// Arguments of another type, and null, compare unequal instead of throwing, unlike the
        /// structural CompareTo.
        /// </summary>
        public bool Equals(object obj, System.Collections.IEqualityComparer comp)
        {
            if (obj is ArrowDetailColumns y)
            {
                return Equals(y, comp);
            }

            return false;
        }

        /// <summary>
        /// Two values are equal exactly when their tags match; null compared against an instance
        /// gives false.
        /// </summary>
        public bool Equals(ArrowDetailColumns obj)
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
        /// Delegates to the typed Equals after a type test, so non-ArrowDetailColumns arguments
        /// give false.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            if (obj is ArrowDetailColumns y)
            {
                return Equals(y);
            }

            return false;
        }
    }

    [CompilationMapping(SourceConstructFlags.SumType)]
    [Struct]
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public readonly partial struct ActivityRowRole : IEquatable<ActivityRowRole>, System.Collections.IStructuralEquatable, IComparable<ActivityRowRole>, IComparable, System.Collections.IStructuralComparable
    {
        /// <summary>
        /// Payload of PrimaryRow; PredecessorRow, SuccessorRow and UnknownRole leave it 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int item;

        /// <summary>
        /// First payload of PredecessorRow and SuccessorRow; PrimaryRow and UnknownRole leave it 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int item1;

        /// <summary>
        /// Second payload of PredecessorRow and SuccessorRow; PrimaryRow and UnknownRole leave it
        /// 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int item2;

        /// <summary>
        /// Case number: 0 PrimaryRow, 1 PredecessorRow, 2 SuccessorRow, 3 UnknownRole. A
        /// default-initialised struct has all fields 0 and so reads as PrimaryRow with Item 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        /// <summary>
        /// Builds tag 0 with the value in item and both item1 and item2 zeroed.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        [DebuggerNonUserCode]
        public static ActivityRowRole NewPrimaryRow(int item)
        {
            return new ActivityRowRole(0, item, 0, 0);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        public bool IsPrimaryRow
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 0;
            }
        }

        /// <summary>
        /// Builds tag 1 with the two values in item1 and item2 and item zeroed; the tag alone
        /// separates it from a SuccessorRow with the same numbers.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        [DebuggerNonUserCode]
        public static ActivityRowRole NewPredecessorRow(int item1, int item2)
        {
            return new ActivityRowRole(1, 0, item1, item2);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        public bool IsPredecessorRow
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 1;
            }
        }

        /// <summary>
        /// Builds tag 2 with the same field layout as PredecessorRow, so NewSuccessorRow(3, 5) and
        /// NewPredecessorRow(3, 5) differ only in Tag.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        [DebuggerNonUserCode]
        public static ActivityRowRole NewSuccessorRow(int item1, int item2)
        {
            return new ActivityRowRole(2, 0, item1, item2);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        public bool IsSuccessorRow
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 2;
            }
        }

        /// <summary>
        /// Builds a fresh value on every read; it carries no payload, so all three int fields stay
        /// 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        public static ActivityRowRole UnknownRole
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            [DebuggerNonUserCode]
            get
            {
                return new ActivityRowRole(3);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        public bool IsUnknownRole
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 3;
            }
        }

        /// <summary>
        /// Returns the stored field whatever the tag, so reading it on any case other than
        /// PrimaryRow yields 0 rather than an error.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        [DebuggerNonUserCode]
        public int Item
        {
            [DebuggerNonUserCode]
            get
            {
                return item;
            }
        }

        /// <summary>
        /// Shared by PredecessorRow and SuccessorRow as their first payload; on PrimaryRow or
        /// UnknownRole it returns 0.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
        [DebuggerNonUserCode]
        public int Item1
        {
            [DebuggerNonUserCode]
            get
            {
                return item1;
            }
        }

        /// <summary>
        /// Shared by PredecessorRow and SuccessorRow as their second payload; on PrimaryRow or
        /// UnknownRole it returns 0.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
        [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
        [DebuggerNonUserCode]
        public int Item2
        {
            [DebuggerNonUserCode]
            get
            {
                return item2;
            }
        }

        /// <summary>
        /// Sets only the tag and leaves the payload fields at their zero defaults; UnknownRole uses
        /// it.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ActivityRowRole))]
        [DebuggerNonUserCode]
        internal ActivityRowRole(int _tag)
        {
            this._tag = _tag;
        }

        /// <summary>
        /// Private so values are built only through the case factories, which keep unused payload
        /// fields at 0.
        /// </summary>
        [DebuggerNonUserCode]
        private ActivityRowRole(int _tag, int item, int item1, int item2)
        {
            this._tag = _tag;
            this.item = item;
            this.item1 = item1;
            this.item2 = item2;
        }

        /// <summary>
        /// Callers should check this, or an Is property, before reading Item, Item1 or Item2, since
        /// those getters do not check the case.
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

        /// <summary>
        /// Supplies the DebuggerDisplay text through FSharp.Core's "%A" formatting.
        /// </summary>
        [DebuggerNonUserCode]
        [SpecialName]
        internal object __DebugDisplay()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ActivityRowRole, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        /// <summary>
        /// Formats with "%+A", which prints the case name followed by its payload values.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ActivityRowRole, string>, Unit, string, string, ActivityRowRole>("%+A")).Invoke(this);
        }
    }
}
