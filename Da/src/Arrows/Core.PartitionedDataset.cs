/*
 * Holds one dataset split into parts: the simulated part and the cached customized,
 * structure-analyzed, diffed and unified parts. Alongside them it keeps the timeline, its
 * intervals and instants, the calendars' working intervals and a time span. The constructor sets
 * all nine fields once, and read-only properties expose them. Equality and hashing are structural
 * over the nine fields. The plain Equals compares each field itself. The comparer overloads test
 * the simulated part and hand the rest to equalsAfterSimulated. GetHashCode folds every field's
 * hash into one number.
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
    /// Formatters that honour Serializable write all nine readonly fields, so each field's type
    /// must also be serializable for such a write to succeed.
    /// </summary>
    [Serializable]
    public sealed class PartitionedDataset : IEquatable<PartitionedDataset>, IStructuralEquatable
    {
      /// <summary>
      /// Each backing field here is hidden from the debugger, which shows the property of the same
      /// name instead; every field is readonly and only the constructor assigns it.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Core.SimulatedDataset _simulated;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ScheduleCaching.CustomizedDataset _customized;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ScheduleCaching.StructureAnalyzedDataset _analyzed;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ScheduleCaching.DiffedDataset _diffed;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ScheduleCaching.UnifiedDataset _unified;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Timeline _timeline;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly TimelineAggregation.TimelineIntervalsAndInstants _timelineIntervalsAndInstants;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly UtilFs.Collections.TypedIndexArray<ReadOnlyMemory<Da.Shared.CalendarWorkingInterval>> _calendarWorkingIntervals;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly TimeSpan _time;

      public Core.SimulatedDataset simulated => this._simulated;

      public ScheduleCaching.CustomizedDataset customized => this._customized;

      public ScheduleCaching.StructureAnalyzedDataset analyzed => this._analyzed;

      public ScheduleCaching.DiffedDataset diffed => this._diffed;

      public ScheduleCaching.UnifiedDataset unified => this._unified;

      public Timeline timeline => this._timeline;

      public TimelineAggregation.TimelineIntervalsAndInstants timelineIntervalsAndInstants => this._timelineIntervalsAndInstants;

      public UtilFs.Collections.TypedIndexArray<ReadOnlyMemory<Da.Shared.CalendarWorkingInterval>> calendarWorkingIntervals => this._calendarWorkingIntervals;

      public TimeSpan time => this._time;

      /// <summary>
      /// DynamicDependency keeps this type's public and non-public fields and properties from being
      /// trimmed whenever the constructor is kept, since structural equality and hashing read them.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Core.PartitionedDataset))]
      public PartitionedDataset(Core.SimulatedDataset simulated, ScheduleCaching.CustomizedDataset customized, ScheduleCaching.StructureAnalyzedDataset analyzed, ScheduleCaching.DiffedDataset diffed, ScheduleCaching.UnifiedDataset unified, Timeline timeline, TimelineAggregation.TimelineIntervalsAndInstants timelineIntervalsAndInstants, UtilFs.Collections.TypedIndexArray<ReadOnlyMemory<Da.Shared.CalendarWorkingInterval>> calendarWorkingIntervals, TimeSpan time) {
        this._simulated = simulated;
        this._customized = customized;
        this._analyzed = analyzed;
        this._diffed = diffed;
        this._unified = unified;
        this._timeline = timeline;
        this._timelineIntervalsAndInstants = timelineIntervalsAndInstants;
        this._calendarWorkingIntervals = calendarWorkingIntervals;
        this._time = time;
      }

      /// <summary>
      /// Plain values (time, calendar working intervals, timeline, customized) are hashed through
      /// F#'s generic hash with comp. The dataset parts and the timeline intervals and instants use
      /// their own GetHashCode(comp).
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        if((object) this == null)
          return 0;
        int num = 0;
        // Each step folds one field into the running hash: adds the field's hash to (num << 6) +
        // (num >> 2), then adds -1640531527. Fields go from last to first, so moving a step
        // changes every hash. Starting from num = 0, the first step gives hash(_time) - 1640531527.
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this._time) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this._calendarWorkingIntervals) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this._timelineIntervalsAndInstants.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this._timeline) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this._unified.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this._diffed.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this._analyzed.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this._customized) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this._simulated.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        return num;
      }

      /// <summary>
      /// Delegates to the comparer overload with F#'s GenericEqualityComparer, so the plain hash
      /// and the structural hash under that comparer are the same value.
      /// </summary>
      public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      /// <summary>
      /// The simulated datasets are compared first, and equalsAfterSimulated is called only when they match. equalsAfterSimulated
      /// takes the two datasets and the comparer and decides the remaining fields.
      /// </summary>
      public bool Equals(PartitionedDataset obj, IEqualityComparer comp) {
        // A null obj is unequal to a non-null this. After the simulated parts match,
        // equalsAfterSimulated checks customized, analyzed, diffed, unified, timeline, its
        // intervals and instants, calendar working intervals and time, in that order.
        return (object) this != null
          ? (object) obj != null && this._simulated.Equals(obj.simulated, comp) && Core.equalsAfterSimulated(this, obj, comp, null)
          : (object) obj == null;
      }

      /// <summary>
      /// Null or any object that is not a PartitionedDataset gives false; otherwise the typed
      /// comparer overload decides.
      /// </summary>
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
      /// used for _customized, _timeline, _calendarWorkingIntervals and _time.
      /// </summary>
      public bool Equals(PartitionedDataset obj) {
        // ER equality treats NaN as equal to itself, unlike the PER equality that F#'s = uses, so
        // a dataset holding NaN in those fields still equals itself.
        return (object) this != null
          ? (object) obj != null && this._simulated.Equals(obj.simulated) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._customized, obj.customized) && this._analyzed.Equals(obj.analyzed) && this._diffed.Equals(obj.diffed) && this._unified.Equals(obj.unified) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._timeline, obj.timeline) && this._timelineIntervalsAndInstants.Equals(obj.timelineIntervalsAndInstants) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._calendarWorkingIntervals, obj.calendarWorkingIntervals) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._time, obj.time)
          : (object) obj == null;
      }

      /// <summary>
      /// A non-PartitionedDataset or null gives false; otherwise the typed Equals decides, with no
      /// comparer involved.
      /// </summary>
      public override bool Equals(object obj) => obj is PartitionedDataset PartitionedDataset ? Equals(PartitionedDataset) : false;
    }
  }
}
