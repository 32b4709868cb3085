/*
 * Defines the data types for a schedule's networks. VirtualNetwork and UnifiedNetwork hold
 * per-activity and per-relationship tables as typed-index arrays, and their constructors store
 * those arrays as given. VirtualRelationship packs a relationship type, two flags and a related
 * activity id into one int, plus a separate id. VirtualNetworkSnapshot hands out predecessor and
 * successor slices of flat relationship arrays, using per-activity offset/count handles.
 * UnifiedSchedule bundles the base date, both networks, calendars and WBS. Equality, hashing and
 * printing follow F# structural conventions through LanguagePrimitives and the "%+A" format.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

using Drarotro;

namespace Da;


public static partial class Types {

  /// <summary>
  /// The logical concept of a network (as opposed to its physical representation).
  /// </summary>
  public sealed partial class VirtualNetwork : IEquatable<VirtualNetwork?>, IStructuralEquatable {
    public TypedIndexArray<VirtualRel> predRels => this._predRels;

    /// <summary>
    /// The attribute makes the trimmer keep every field and property of this type wherever the
    /// constructor is kept, because reflection-driven code such as the "%+A" printer reads those
    /// members.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(VirtualNetwork))]
    public VirtualNetwork(int numActivities, int numRelationships, TypedIndexArray<VirtualActivityDesc> activityDescriptions, TypedIndexArray<int> activityVirtualIds, TypedIndexArray<RelsHandle> predHandles, TypedIndexArray<VirtualRel> predRels) {
      // Each argument is stored by reference with no copy or validation, so the caller must pass
      // arrays sized consistently with numActivities and numRelationships.
      this._numActivities = numActivities;
      this._numRelationships = numRelationships;
      this._activityDescriptions = activityDescriptions;
      this._activityVirtualIds = activityVirtualIds;
      this._predHandles = predHandles;
      this._predRels = predRels;
    }

    /// <summary>
    /// Builds an F# "%+A" format on each call, giving a structured dump of the members.
    /// </summary>
    public override string ToString() =>
      ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<VirtualNetwork, string>, Microsoft.FSharp.Core.Unit, string, string, VirtualNetwork>("%+A")).Invoke(this);

    /// <summary>
    /// Folds the six members in reverse declaration order with h = -1640531527 + x + (h &lt;&lt; 6)
    /// + (h &gt;&gt; 2). For example, when h is 8 before a step, (8 &lt;&lt; 6) + (8 &gt;&gt; 2) =
    /// 512 + 2 = 514, so the next h is -1640531527 + x + 514. It covers the same members that
    /// Equals compares, so reordering the steps changes every hash.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) {
      var hashValue = 0;
      {
        hashValue = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this._predRels) + ((hashValue << 6) + (hashValue >> 2));
        hashValue = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.predHandles) + ((hashValue << 6) + (hashValue >> 2));
        hashValue = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.activityVirtualIds) + ((hashValue << 6) + (hashValue >> 2));
        hashValue = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.activityDescriptions) + ((hashValue << 6) + (hashValue >> 2));
        hashValue = -1640531527 + this.numRelationships + ((hashValue << 6) + (hashValue >> 2));
        hashValue = -1640531527 + this.numActivities + ((hashValue << 6) + (hashValue >> 2));
      }
      return hashValue;
    }
    /// <summary>
    /// The default hash uses F#'s generic equality comparer for the array members.
    /// </summary>
    public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// Null yields false. The two counts are compared first so that a mismatch stops before any
    /// array comparison, and the arrays are then compared element-wise through comp.
    /// </summary>
    public bool Equals(VirtualNetwork? obj, IEqualityComparer comp) =>
      obj is not null
      && this.numActivities == obj.numActivities
      && this.numRelationships == obj.numRelationships
      && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.activityDescriptions, obj.activityDescriptions)
      && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.activityVirtualIds, obj.activityVirtualIds)
      && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.predHandles, obj.predHandles)
      && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this._predRels, obj.predRels);
    /// <summary>
    /// Any object that is not a VirtualNetwork, null included, is unequal.
    /// </summary>
    public bool Equals(object? obj, IEqualityComparer comp) => obj is VirtualNetwork v ? this.Equals(v, comp) : false;
    /// <summary>
    /// Same member order as the comparer overload, but the arrays go through F#'s ER generic
    /// equality instead of a supplied comparer.
    /// </summary>
    public bool Equals(VirtualNetwork? obj) =>
      obj is not null
      && this.numActivities == obj.numActivities
      && this.numRelationships == obj.numRelationships
      && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.activityDescriptions, obj.activityDescriptions)
      && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.activityVirtualIds, obj.activityVirtualIds)
      && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.predHandles, obj.predHandles)
      && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._predRels, obj.predRels);
    public override bool Equals(object? obj) => obj is VirtualNetwork v ? this.Equals(v) : false;
  }


  /// <summary>
  /// Represents a unified network, combines information from the actual and virtual networks of an Unified Schedule.
  /// </summary>
  [Serializable]
  public sealed partial class UnifiedNetwork : IEquatable<UnifiedNetwork?>, IStructuralEquatable {
    /// <summary>
    /// The backing fields are internal, so code in the same assembly can change them after
    /// construction. The properties below only read them.
    /// </summary>
    internal int _numActivities;
    internal int _numRelationships;
    internal TypedIndexArray<UnifiedRel> _unifiedRels;
    internal TypedIndexArray<UnifiedRel> _unifiedPredRels;
    internal UnifiedRel[] _unifiedSuccRels;
    internal TypedIndexArray<int> _unifiedRelIdToSuccRelIdx;
    internal TypedIndexArray<RelsHandle> _unifiedPredHandles;
    internal TypedIndexArray<RelsHandle> _unifiedSuccHandles;
    internal TypedIndexArray<string> _activityCodes;
    internal Dictionary<string, int> _activityCodeToId;
    internal TypedIndexArray<string> _activityNames;
    internal TypedIndexArray<int> _activityFirstNames;

    public int numActivities => this._numActivities;
    public int numRelationships => this._numRelationships;
    public TypedIndexArray<UnifiedRel> unifiedRels => this._unifiedRels;
    public TypedIndexArray<UnifiedRel> unifiedPredRels => this._unifiedPredRels;
    public UnifiedRel[] unifiedSuccRels => this._unifiedSuccRels;
    public TypedIndexArray<int> unifiedRelIdToSuccRelIdx => this._unifiedRelIdToSuccRelIdx;
    public TypedIndexArray<RelsHandle> unifiedPredHandles => this._unifiedPredHandles;
    public TypedIndexArray<RelsHandle> unifiedSuccHandles => this._unifiedSuccHandles;
    public TypedIndexArray<string> activityCodes => this._activityCodes;
    public Dictionary<string, int> activityCodeToId => this._activityCodeToId;
    public TypedIndexArray<string> activityNames => this._activityNames;
    public TypedIndexArray<int> activityFirstNames => this._activityFirstNames;

    /// <summary>
    /// Keeps all fields and properties of UnifiedNetwork from being trimmed, so reflection-based
    /// formatting of the type still sees them.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(UnifiedNetwork))]
    public UnifiedNetwork(int numActivities, int numRelationships, TypedIndexArray<UnifiedRel> unifiedRels, TypedIndexArray<UnifiedRel> unifiedPredRels, UnifiedRel[] unifiedSuccRels, TypedIndexArray<int> unifiedRelIdToSuccRelIdx, TypedIndexArray<RelsHandle> unifiedPredHandles, TypedIndexArray<RelsHandle> unifiedSuccHandles, TypedIndexArray<string> activityCodes, Dictionary<string, int> activityCodeToId, TypedIndexArray<string> activityNames, TypedIndexArray<int> activityFirstNames) {
      // Stores all twelve arguments by reference and does not check that they agree with each
      // other.
      this._numActivities = numActivities;
      this._numRelationships = numRelationships;
      this._unifiedRels = unifiedRels;
      this._unifiedPredRels = unifiedPredRels;
      this._unifiedSuccRels = unifiedSuccRels;
      this._unifiedRelIdToSuccRelIdx = unifiedRelIdToSuccRelIdx;
      this._unifiedPredHandles = unifiedPredHandles;
      this._unifiedSuccHandles = unifiedSuccHandles;
      this._activityCodes = activityCodes;
      this._activityCodeToId = activityCodeToId;
      this._activityNames = activityNames;
      this._activityFirstNames = activityFirstNames;
    }

    public override string ToString() =>
      ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<UnifiedNetwork, string>, Microsoft.FSharp.Core.Unit, string, string, UnifiedNetwork>("%+A")).Invoke(this);

    /// <summary>
    /// Hashing is handed to Types.hashUnifiedNetwork together with this instance, the comparer and
    /// null.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) => Types.hashUnifiedNetwork(comp, this, null);
    public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// Compares the two counts and the first two relationship arrays inline, and passes the
    /// remaining members to Types.equalsUnifiedNetworkTailWithComparer.
    /// </summary>
    public bool Equals(UnifiedNetwork? obj, IEqualityComparer comp) =>
      obj is not null
      && this._numActivities == obj._numActivities
      && this._numRelationships == obj._numRelationships
      && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this._unifiedRels, obj._unifiedRels)
      && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this._unifiedPredRels, obj._unifiedPredRels)
      && Types.equalsUnifiedNetworkTailWithComparer(this, obj, comp, null);
    public bool Equals(object? obj, IEqualityComparer comp) => obj is UnifiedNetwork v ? this.Equals(v, comp) : false;
    /// <summary>
    /// Without a comparer, only the counts are checked here, and equalsUnifiedNetworkTail decides
    /// every array and dictionary member.
    /// </summary>
    public bool Equals(UnifiedNetwork? obj) =>
      obj is not null
      && this._numActivities == obj._numActivities
      && this._numRelationships == obj._numRelationships
      && Types.equalsUnifiedNetworkTail(this, obj, null);
    public override bool Equals(object? obj) => obj is UnifiedNetwork v ? this.Equals(v) : false;
  }


  /// <summary>
  /// Represents a virtual dependency between two activities in the same schedule.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Sequential)]
  public readonly struct VirtualRelationship : IEquatable<VirtualRelationship>, IStructuralEquatable, IComparable<VirtualRelationship>, IComparable, IStructuralComparable {
    /// <summary>
    /// Layout of word: bits 26–31 hold the relationship type, bit 25 the active-hard-constraint
    /// flag, bit 24 the overridden flag, and bits 0–23 the related activity id. For example, (2
    /// &lt;&lt; 26) | (1 &lt;&lt; 25) | 5 = 167772165 decodes to type 2, hard constraint set, not
    /// overridden, related activity 5.
    /// </summary>
    public int _word => this.word;
    public int id => this.idValue;
    /// <summary>
    /// &gt;&gt; on int is an arithmetic shift, so when bit 31 is set the extracted type value is
    /// negative.
    /// </summary>
    public Drarotro.RelationshipType RelType => (RelationshipType)((this.word >> 26));
    public bool IsActiveHardConstraint => (this.word & (1 << 25)) != 0;
    public bool IsOverridenByConstraint => (this.word & (1 << 24)) != 0;
    /// <summary>
    /// The mask (1 &lt;&lt; 24) - 1 keeps the low 24 bits, so related ids run from 0 to 16777215.
    /// </summary>
    public int RelatedActId => ((this.word) & ((1 << 24) - 1));
    /// <summary>
    /// Id and id both return idValue.
    /// </summary>
    public int Id => this.idValue;


    /// <summary>
    /// Orders by the whole word as a signed int, then by id. The type bits therefore dominate, then
    /// the flags, then the related activity id. Words with bit 31 set are negative and sort first.
    /// </summary>
    public int CompareTo(VirtualRelationship obj) {
      var cmp = Comparer<int>.Default.Compare(this.word, obj.word);
      if (cmp < 0) return cmp;
      else if (cmp > 0) return cmp;
      else return Comparer<int>.Default.Compare(this.idValue, obj.idValue);
    }
    /// <summary>
    /// Unboxing null to this struct throws NullReferenceException, and any other type throws
    /// InvalidCastException.
    /// </summary>
    public int CompareTo(object? obj) => this.CompareTo((VirtualRelationship)obj!);
    /// <summary>
    /// The IComparer argument is ignored, so this gives the same ordering as CompareTo.
    /// </summary>
    public int CompareTo(object? obj, IComparer comp) {
      var other = (VirtualRelationship)obj!;
      var cmp = Comparer<int>.Default.Compare(this.word, other.word);
      if (cmp < 0) return cmp;
      else if (cmp > 0) return cmp;
      else return Comparer<int>.Default.Compare(this.idValue, other.idValue);
    }

    public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    /// <summary>
    /// Uses the same mixing step as VirtualNetwork, over idValue and then word. comp is not used.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) {
      var hashValue = 0;
      {
        hashValue = -1640531527 + this.idValue + ((hashValue << 6) + (hashValue >> 2));
        hashValue = -1640531527 + this.word + ((hashValue << 6) + (hashValue >> 2));
      }
      return hashValue;
    }
    /// <summary>
    /// Equal exactly when CompareTo returns 0, so ordering, equality and hashing agree.
    /// </summary>
    public bool Equals(VirtualRelationship obj) => this.word == obj.word && this.idValue == obj.idValue;
    public override bool Equals(object? obj) => obj is VirtualRelationship v ? this.Equals(v) : false;
    /// <summary>
    /// The comparer is ignored, because both members are plain ints.
    /// </summary>
    public bool Equals(VirtualRelationship obj, IEqualityComparer comp) => this.word == obj.word && this.idValue == obj.idValue;
    public bool Equals(object? obj, IEqualityComparer comp) => obj is VirtualRelationship v ? this.Equals(v, comp) : false;


    internal readonly int word;
    internal readonly int idValue;

    /// <summary>
    /// The word is stored as given. The caller must pack type, flags and related id into the bit
    /// layout the accessors read.
    /// </summary>
    public VirtualRelationship(int word, int id) {
      this.word = word;
      this.idValue = id;
    }
  }

  /// <summary>
  /// Stores each direction's relationships in one flat array, with a RelsHandle per activity that
  /// selects that activity's contiguous run by offset and count.
  /// </summary>
  [Serializable]
  public class VirtualNetworkSnapshot {
    /// <summary>
    /// The slice runs from the handle's start (offset) for count entries. The id is indexed without a
    /// bounds check beyond the array's own, so it must be a valid activity index.
    /// </summary>
    public ReadOnlySpan<VirtualRelationship> GetPredecessors(int actId) {
      // The span wraps predRels directly, so callers see the array's current contents. Slice
      // throws ArgumentOutOfRangeException if offset plus count runs past the array.
      var predRelHandle = this.predRelHandles.rawArrayUnsafe[actId];
      return new ReadOnlySpan<VirtualRelationship>(this.predRels).Slice(predRelHandle.offset, predRelHandle.count);
    }

    /// <summary>
    /// Works the same way as GetPredecessors but over the successor array and handles, with the
    /// same requirement that actId is a valid activity index.
    /// </summary>
    public ReadOnlySpan<VirtualRelationship> GetSuccessors(int actId) {
      var succRelHandle = this.succRelHandles.rawArrayUnsafe[actId];
      return new ReadOnlySpan<VirtualRelationship>(this.succRels).Slice(succRelHandle.offset, succRelHandle.count);
    }


    internal Types.VirtualRelationship[] succRels;
    internal TypedIndexArray<RelsHandle> succRelHandles;
    internal Types.VirtualRelationship[] predRels;
    internal TypedIndexArray<RelsHandle> predRelHandles;
    internal Types.VirtualNetwork network;
    internal int[] activityIds;
  }


  [Serializable]
  public sealed partial class UnifiedSchedule<TProcessedCalendar> : IEquatable<UnifiedSchedule<TProcessedCalendar>?>, IStructuralEquatable {
    /// <summary>
    /// A schedule is generic over the processed calendar type, which passes through only to the
    /// calendars member.
    /// </summary>
    internal DateTime _baseDate;
    internal UnifiedNetwork _network;
    internal VirtualNetwork _virtualNetwork;
    internal UnifiedCalendars<TProcessedCalendar> _calendars;
    internal UnifiedWbs _wbs;

    public DateTime baseDate => this._baseDate;
    public UnifiedNetwork network => this._network;
    public VirtualNetwork virtualNetwork => this._virtualNetwork;
    public UnifiedCalendars<TProcessedCalendar> calendars => this._calendars;
    public UnifiedWbs wbs => this._wbs;


    /// <summary>
    /// typeof(UnifiedSchedule&lt;&gt;) names the open generic, so members are preserved for every
    /// TProcessedCalendar instantiation.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(UnifiedSchedule<>))]
    public UnifiedSchedule(DateTime baseDate, UnifiedNetwork network, VirtualNetwork virtualNetwork, UnifiedCalendars<TProcessedCalendar> calendars, UnifiedWbs wbs) {
      this._baseDate = baseDate;
      this._network = network;
      this._virtualNetwork = virtualNetwork;
      this._calendars = calendars;
      this._wbs = wbs;
    }

    /// <summary>
    /// Formats with "%+A", so the output nests the networks', calendars' and WBS's own structured
    /// printing.
    /// </summary>
    public override string ToString() =>
      ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<UnifiedSchedule<TProcessedCalendar>, string>, Microsoft.FSharp.Core.Unit, string, string, UnifiedSchedule<TProcessedCalendar>>("%+A")).Invoke(this);
  }
}
