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
  }
}
