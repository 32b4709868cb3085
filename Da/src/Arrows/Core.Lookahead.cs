/*
 * Defines an ordering for arrows and an eight-case lookahead value. ArrowComparer orders arrows
 * first by alignment cast to int, then by the absolute distance between start and finish.
 * Lookahead holds one integer tag from 0 to 7, and each case is a single shared static instance
 * returned by its property. Equality, hashing and ordering all reduce to the tag, and a non-null
 * Lookahead ranks above null.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections;
using System.Linq;
using Microsoft.FSharp.Collections;
namespace Da.Arrows
{
  /// <summary>
  /// Library <c>Da.Arrows.Core</c>
  /// </summary>
  public static partial class Core
  {
    /// <summary>
    /// Holds no state, so one instance can serve any sort or sorted collection of Da.Shared.Arrow.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal sealed class ArrowComparer : IComparer<Da.Shared.Arrow>
    {
      /// <summary>
      /// Tuples compare element by element, so alignment decides first and span only breaks ties.
      /// Because of Math.Abs, direction is ignored: start 2, finish 7 and start 7, finish 2 both
      /// have span 5. Under equal alignment, a span of 3 sorts before a span of 5.
      /// </summary>
      int IComparer<Da.Shared.Arrow>.Compare(Da.Shared.Arrow arr1, Da.Shared.Arrow arr2) => ((int) arr1.alignment, Math.Abs(arr1.finish - arr1.start)).CompareTo(((int) arr2.alignment, Math.Abs(arr2.finish - arr2.start)));
    }
    /// <summary>
    /// <para> Lookahead period from now: two weeks, one to six months, or one to five years </para>
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed partial class Lookahead : IEquatable<Lookahead>, IStructuralEquatable
                                  , IComparable<Lookahead>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Case index fixed at construction; every Is-property, comparison, equality check and hash
      /// reads only this value.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;

      /// <summary>
      /// The case properties return these cached instances, so two values obtained from the same
      /// property are the same reference.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly Core.Lookahead _unique_Weeks2 = new Core.Lookahead(0);

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly Core.Lookahead _unique_Months1 = new Core.Lookahead(1);

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly Core.Lookahead _unique_Months2 = new Core.Lookahead(2);

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly Core.Lookahead _unique_Months3 = new Core.Lookahead(3);

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly Core.Lookahead _unique_Months6 = new Core.Lookahead(4);

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly Core.Lookahead _unique_Years1 = new Core.Lookahead(5);

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly Core.Lookahead _unique_Years2 = new Core.Lookahead(6);

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly Core.Lookahead _unique_Years5 = new Core.Lookahead(7);

      /// <summary>
      /// The tag is stored without a range check; a value outside 0 to 7 matches no Is-property but
      /// still compares and hashes by its number.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Core.Lookahead))]
      internal Lookahead(int _tag) => this._tag = _tag;

      /// <summary>
      /// Returns the cached instance instead of allocating, which lets the equality methods succeed
      /// early on reference equality.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static Core.Lookahead Weeks2 => Core.Lookahead._unique_Weeks2;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsWeeks2 => this.Tag == 0;

      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static Core.Lookahead Months1 => Core.Lookahead._unique_Months1;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsMonths1 => this.Tag == 1;

      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static Core.Lookahead Months2 => Core.Lookahead._unique_Months2;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsMonths2 => this.Tag == 2;

      [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static Core.Lookahead Months3 => Core.Lookahead._unique_Months3;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsMonths3 => this.Tag == 3;

      [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static Core.Lookahead Months6 => Core.Lookahead._unique_Months6;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsMonths6 => this.Tag == 4;

      [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static Core.Lookahead Years1 => Core.Lookahead._unique_Years1;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsYears1 => this.Tag == 5;

      [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static Core.Lookahead Years2 => Core.Lookahead._unique_Years2;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsYears2 => this.Tag == 6;

      [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static Core.Lookahead Years5 => Core.Lookahead._unique_Years5;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsYears5 => this.Tag == 7;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int Tag => this._tag;

      /// <summary>
      /// Backs the DebuggerDisplay attribute on Lookahead by passing this value through the F#
      /// printf formatter with a structured %A format.
      /// </summary>
      [CompilerGenerated]
      [DebuggerHidden]
      internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Core.Lookahead, string>>(new PrintfFormat<FSharpFunc<Core.Lookahead, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      /// <summary>
      /// The same reference gives 0, and a null argument gives 1. Otherwise the result is the tag
      /// difference: Weeks2 (0) against Years5 (7) gives -7. Within 0 to 7 the subtraction cannot
      /// overflow.
      /// </summary>
      public int CompareTo(Core.Lookahead obj) => (object) this == obj ? 0 : ((object) this == null ? -1 : !((object) obj == null) ? this._tag - obj._tag : 1);
      /// <summary>
      /// A null argument passes through the cast and yields 1 from the typed overload. An argument
      /// of any other type throws InvalidCastException.
      /// </summary>
      public int CompareTo(object obj) => this.CompareTo((Core.Lookahead) obj);
      /// <summary>
      /// Matches the typed overload and ignores comp. The cast runs only after the null check, so a
      /// null argument still returns 1.
      /// </summary>
      public int CompareTo(object obj, IComparer comp) => (object) this == obj ? 0 : ((object) this == null ? -1 : !((object) obj == null) ? this._tag - ((Core.Lookahead) obj)._tag : 1);

      /// <summary>
      /// The hash is the tag itself, so the cases hash to 0 through 7; comp is ignored.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) => (object) this == null ? 0 : this._tag;

      /// <summary>
      /// The comparer passed in goes unused by the overload, so the result is the tag.
      /// </summary>
      public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      /// <summary>
      /// Returns true for the same reference, or for two non-null instances whose tags match; a
      /// null argument gives false.
      /// </summary>
      public bool Equals(Core.Lookahead obj, IEqualityComparer comp) => (object) this == obj || ((!((object) this == null)) && ((object) obj != null) && this._tag == obj._tag);
      /// <summary>
      /// Any argument that is not a Lookahead, including null, is unequal.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) => obj is Core.Lookahead Lookahead ? Equals(Lookahead, comp) : false;
    }

  }
}
