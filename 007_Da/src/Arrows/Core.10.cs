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
    /// Dataset Type for Simulation
    /// </summary>
    public sealed partial class SimulatedDataset : IEquatable<SimulatedDataset>, IStructuralEquatable
    {
      /// <summary>
      /// Hashing uses F#'s generic equality comparer, the same default that the comparer-based
      /// Equals path expects.
      /// </summary>
      public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      public bool Equals(SimulatedDataset obj, IEqualityComparer comp) {
        // The comparer-based path checks fpm generically, fpn with the comparer, and then fll. The
        // checks stop at the first false.
        return (object) this != null
          ? (object) obj != null && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, fpm, obj.fpm) && fpn.Equals(obj.fpn, comp) && Core.fll(this, obj, comp, null)
          : (object) obj == null;
      }

      /// <summary>
      /// A non-null object of any other type is never equal.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) => obj is SimulatedDataset SimulatedDataset ? Equals(SimulatedDataset, comp) : false;
      /// <summary>
      /// Returns a string that represents the current object.
      /// </summary>
      /// <returns>
      /// A string that represents the current object.
      /// </returns>
      public override string ToString() => "[SimulatedDataset]";
      /// <summary>
      /// Plain equality hands the whole comparison to flm, so it can differ from the comparer-based
      /// overload above.
      /// </summary>
      public bool Equals(SimulatedDataset obj) {
        return (object) this != null
          ? (object) obj != null && Core.flm(this, obj, null)
          : (object) obj == null;
      }
      public override bool Equals(object obj) => obj is SimulatedDataset SimulatedDataset ? Equals(SimulatedDataset) : false;
    }
    /// <summary>
    /// Dataset Partition into seperate Structure Types for Simulation and Visualization
    /// </summary>
    [Serializable]
    public sealed class PartitionedDataset : IEquatable<PartitionedDataset>, IStructuralEquatable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Core.SimulatedDataset fpw;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ScheduleCaching.CustomizedDataset fpx;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ScheduleCaching.StructureAnalyzedDataset fpy;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ScheduleCaching.DiffedDataset fpz;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ScheduleCaching.UnifiedDataset fqa;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Timeline fqb;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly TimelineAggregation.TimelineIntervalsAndInstants fqc;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly UtilFs.Collections.TypedIndexArray<ReadOnlyMemory<Da.Shared.CalendarWorkingInterval>> fqd;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly TimeSpan fqe;

      public Core.SimulatedDataset simulated => this.fpw;

      public ScheduleCaching.CustomizedDataset customized => this.fpx;

      public ScheduleCaching.StructureAnalyzedDataset analyzed => this.fpy;

      public ScheduleCaching.DiffedDataset diffed => this.fpz;

      public ScheduleCaching.UnifiedDataset unified => this.fqa;

      public Timeline timeline => this.fqb;

      public TimelineAggregation.TimelineIntervalsAndInstants timelineIntervalsAndInstants => this.fqc;

      public UtilFs.Collections.TypedIndexArray<ReadOnlyMemory<Da.Shared.CalendarWorkingInterval>> calendarWorkingIntervals => this.fqd;

      public TimeSpan time => this.fqe;

      /// <summary>
      /// The DynamicDependency keeps every field and property of this type when trimming, so code
      /// that reaches members by reflection still finds them.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Core.PartitionedDataset))]
      public PartitionedDataset(Core.SimulatedDataset simulated, ScheduleCaching.CustomizedDataset customized, ScheduleCaching.StructureAnalyzedDataset analyzed, ScheduleCaching.DiffedDataset diffed, ScheduleCaching.UnifiedDataset unified, Timeline timeline, TimelineAggregation.TimelineIntervalsAndInstants timelineIntervalsAndInstants, UtilFs.Collections.TypedIndexArray<ReadOnlyMemory<Da.Shared.CalendarWorkingInterval>> calendarWorkingIntervals, TimeSpan time) {
        this.fpw = simulated;
        this.fpx = customized;
        this.fpy = analyzed;
        this.fpz = diffed;
        this.fqa = unified;
        this.fqb = timeline;
        this.fqc = timelineIntervalsAndInstants;
        this.fqd = calendarWorkingIntervals;
        this.fqe = time;
      }

      /// <summary>
      /// Fields equal under Equals(obj, comp) must also hash the same here. A field that joins the
      /// equality checks needs a step in this chain too.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        if((object) this == null)
          return 0;
        int num = 0;
        // Each step folds one field into the running hash: adds the field's hash to (num << 6) +
        // (num >> 2), then adds -1640531527. Fields go from last to first, so moving a step
        // changes every hash. Starting from num = 0, the first step gives hash(fqe) - 1640531527.
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.fqe) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.fqd) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.fqc.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.fqb) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.fqa.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.fpz.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.fpy.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.fpx) + ((num << 6) + (num >> 2)));
        // The simulated dataset is folded in last, so its hash counts most directly in the result.
        num = -1640531527 + (this.fpw.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        return num;
      }

      public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      /// <summary>
      /// The simulated datasets are compared first, and fln is called only when they match. fln
      /// takes the two datasets and the comparer and decides the remaining fields.
      /// </summary>
      public bool Equals(PartitionedDataset obj, IEqualityComparer comp) {
        return (object) this != null
          ? (object) obj != null && this.fpw.Equals(obj.fpw, comp) && Core.fln(this, obj, comp, null)
          : (object) obj == null;
      }

      public bool Equals(object obj, IEqualityComparer comp) => obj is PartitionedDataset PartitionedDataset ? Equals(PartitionedDataset, comp) : false;
      /// <summary>
      /// Returns a string that represents the current object.
      /// </summary>
      /// <returns>
      /// A string that represents the current object.
      /// </returns>
      public override string ToString() => "[PartitionedDataset]";
      /// <summary>
      /// Fields are checked in declaration order and the check stops at the first mismatch.
      /// Replacing a field's type means choosing between its own Equals and the generic ER equality
      /// used for fpx, fqb, fqd and fqe.
      /// </summary>
      public bool Equals(PartitionedDataset obj) {
        return (object) this != null
          ? (object) obj != null && this.fpw.Equals(obj.fpw) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.fpx, obj.fpx) && this.fpy.Equals(obj.fpy) && this.fpz.Equals(obj.fpz) && this.fqa.Equals(obj.fqa) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.fqb, obj.fqb) && this.fqc.Equals(obj.fqc) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.fqd, obj.fqd) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.fqe, obj.fqe)
          : (object) obj == null;
      }

      public override bool Equals(object obj) => obj is PartitionedDataset PartitionedDataset ? Equals(PartitionedDataset) : false;
    }
    /// <summary>
    /// This comparer holds no state, so one instance can be shared by any number of sorts.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal sealed class ArrowComparer : IComparer<Da.Shared.Arrow>
    {
      /// <summary>
      /// Arrows are ordered by alignment, read as an int, and then by span length. The span is
      /// Math.Abs(finish - start), so direction doesn't matter: start 10, finish 4 and start 4,
      /// finish 10 both give 6. Arrows with equal alignment and equal span compare as 0 in either
      /// order.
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
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;

      /// <summary>
      /// Each case is one shared instance, so reference equality agrees with tag equality for these
      /// instances. Tags run from 0 to 7 in the declared order, from the shortest period to the
      /// longest.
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

      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Core.Lookahead))]
      internal Lookahead(int _tag) => this._tag = _tag;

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
      /// The debugger shows the case through F# %A formatting rather than the Tag number.
      /// </summary>
      [CompilerGenerated]
      [DebuggerHidden]
      internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Core.Lookahead, string>>(new PrintfFormat<FSharpFunc<Core.Lookahead, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      /// <summary>
      /// Lookaheads order by tag, so Weeks2 sorts before Months1 and Years5 sorts last. A null
      /// sorts before any value. Tags are 0 to 7, so subtracting them can't overflow.
      /// </summary>
      public int CompareTo(Core.Lookahead obj) => (object) this == obj ? 0 : ((object) this == null ? -1 : !((object) obj == null) ? this._tag - obj._tag : 1);
      /// <summary>
      /// The object is cast without a type check, so any argument other than a Lookahead or null
      /// throws InvalidCastException.
      /// </summary>
      public int CompareTo(object obj) => this.CompareTo((Core.Lookahead) obj);
      /// <summary>
      /// The comparer is ignored here and the result matches CompareTo(Lookahead). The cast throws
      /// for objects that aren't a Lookahead.
      /// </summary>
      public int CompareTo(object obj, IComparer comp) => (object) this == obj ? 0 : ((object) this == null ? -1 : !((object) obj == null) ? this._tag - ((Core.Lookahead) obj)._tag : 1);

      /// <summary>
      /// The tag itself is the hash, which keeps hashing in line with Equals, since equality
      /// compares only the tag.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) => (object) this == null ? 0 : this._tag;

      public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      /// <summary>
      /// Same reference or same tag counts as equal. The comparer is never consulted.
      /// </summary>
      public bool Equals(Core.Lookahead obj, IEqualityComparer comp) => (object) this == obj || ((!((object) this == null)) && ((object) obj != null) && this._tag == obj._tag);
      public bool Equals(object obj, IEqualityComparer comp) => obj is Core.Lookahead Lookahead ? Equals(Lookahead, comp) : false;
    }

  }
}
