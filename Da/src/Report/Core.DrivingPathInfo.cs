/*
 * Defines the immutable report records FullProgressTableEntry, DrivingPathActInfo and
 * DrivingPathInfo, plus the NumPaths union, all nested in the partial class Core. Each record
 * stores its values in internal fields that are set once by the constructor and read through
 * matching properties. Each record also implements ordering, hashing and equality over its fields,
 * and each has a structural variant that takes an external IComparer or IEqualityComparer.
 * ToString formats every record with the F# "%+A" printer. DrivingPathInfo settles id and start
 * itself, then hands the rest of comparison, hashing and equality to the DrivingPathInfoCompare,
 * DrivingPathInfoCompareWith, DrivingPathInfoHash and DrivingPathInfoEquals helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Da.Report
{
  public static partial class Core
  {

  /// <summary>
  /// A progress table entry: <c>entryId</c>, <c>emptyWorkDays</c> and
  /// <c>stats</c> (the activity progress statistics).
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed partial class FullProgressTableEntry : IEquatable<FullProgressTableEntry>, IComparable<FullProgressTableEntry>, System.IComparable, IStructuralEquatable, IStructuralComparable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal int _entryId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal double _emptyWorkDays;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal TimelineAggregation.ActivityProgressStats _stats;

    /// <summary>
    /// The CompilationMapping index gives each property's position among the record fields: 0 here,
    /// then 1 and 2 below. This is the same order CompareTo walks.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public int entryId
    { [DebuggerNonUserCode]
      get
      { return _entryId; }
    }

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public double emptyWorkDays
    { [DebuggerNonUserCode]
      get
      { return _emptyWorkDays; }
    }

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public TimelineAggregation.ActivityProgressStats stats
    { [DebuggerNonUserCode]
      get
      { return _stats; }
    }

    /// <summary>
    /// Stores the three values exactly as given, with no validation. DynamicDependency keeps the
    /// fields and properties from being trimmed, because the "%+A" printer reaches them by
    /// reflection.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(FullProgressTableEntry))]
    public FullProgressTableEntry(int entryId, double emptyWorkDays, TimelineAggregation.ActivityProgressStats stats)
    {
      _entryId = entryId;
      _emptyWorkDays = emptyWorkDays;
      _stats = stats;
    }

    /// <summary>
    /// Prints the record as a structured layout that shows field names and values.
    /// </summary>
    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<FullProgressTableEntry, string>, Unit, string, string, FullProgressTableEntry>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Orders by entryId, then emptyWorkDays, then stats, and stops at the first difference. For
    /// example, (3, 2.0, s) against (3, 5.0, t) ties on entryId, and 2.0 &lt; 5.0 gives -1 without
    /// looking at stats. A null argument compares as 1, so null sorts before any entry.
    /// </summary>
    public int CompareTo(FullProgressTableEntry obj)
    {
      if (this == null)
      {
        return obj == null ? 0 : -1;
      }
      else if (obj == null)
      {
        return 1;
      }

      int result = _entryId.CompareTo(obj._entryId);
      if (result != 0)
      {
        return result;
      }

      // For ordinary doubles one of the three tests decides. When either side is NaN all three are
      // false, and the generic comparer decides the result instead.
      result =
        _emptyWorkDays < obj._emptyWorkDays ? -1
        : _emptyWorkDays > obj._emptyWorkDays ? 1
        : _emptyWorkDays == obj._emptyWorkDays ? 0
        : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(LanguagePrimitives.GenericComparer, _emptyWorkDays, obj._emptyWorkDays);
      if (result != 0)
      {
        return result;
      }

      return _stats.CompareTo((object)obj._stats, LanguagePrimitives.GenericComparer);
    }

    /// <summary>
    /// The cast throws InvalidCastException for an object of another type. A null argument casts to
    /// null and takes the null branch.
    /// </summary>
    public int CompareTo(object obj)
    {
      return CompareTo((FullProgressTableEntry)obj);
    }

    /// <summary>
    /// Uses the same field order as CompareTo(FullProgressTableEntry), but passes comp to the NaN
    /// fallback and to the stats comparison instead of the default generic comparer.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      FullProgressTableEntry other = (FullProgressTableEntry)obj;

      if (this == null)
      {
        return (FullProgressTableEntry)obj == null ? 0 : -1;
      }
      else if ((FullProgressTableEntry)obj == null)
      {
        return 1;
      }

      int result = _entryId.CompareTo(other._entryId);
      if (result != 0)
      {
        return result;
      }

      result =
        _emptyWorkDays < other._emptyWorkDays ? -1
        : _emptyWorkDays > other._emptyWorkDays ? 1
        : _emptyWorkDays == other._emptyWorkDays ? 0
        : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, _emptyWorkDays, other._emptyWorkDays);
      if (result != 0)
      {
        return result;
      }

      return _stats.CompareTo((object)other._stats, comp);
    }

    /// <summary>
    /// Folds the fields in reverse declaration order: stats, then emptyWorkDays, then entryId. Each
    /// step computes num1 = -1640531527 + (fieldHash + (num1 &lt;&lt; 6) + (num1 &gt;&gt; 2)), so
    /// the first step with num1 = 0 is just -1640531527 + stats hash. The arithmetic wraps on
    /// overflow because C# integer arithmetic is unchecked by default.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      if (this == null)
      {
        return 0;
      }
      else
      {
        int num;
        int num1 = 0;
        num1 = -1640531527 + (_stats.GetHashCode(comp) + ((num1 << 6) + (num1 >> 2)));
        num1 = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, _emptyWorkDays) + ((num1 << 6) + (num1 >> 2)));
        num = -1640531527 + (_entryId + ((num1 << 6) + (num1 >> 2)));

        return num;
      }
    }

    public sealed override int GetHashCode()
    {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Compares emptyWorkDays with plain ==, so two NaN values are unequal here, while
    /// Equals(FullProgressTableEntry) treats them as equal. The stats are compared last, with comp,
    /// and only when entryId and emptyWorkDays both match.
    /// </summary>
    public bool Equals(FullProgressTableEntry obj, IEqualityComparer comp)
    {
      return
        this == null ?
          !((FullProgressTableEntry)obj != null)
        :
          (FullProgressTableEntry)obj != null && (this._entryId == ((FullProgressTableEntry)obj)._entryId && this._emptyWorkDays == ((FullProgressTableEntry)obj)._emptyWorkDays ? _stats.Equals(((FullProgressTableEntry)obj)._stats, comp) : false);
    }

    /// <summary>
    /// Returns false for null and for objects of any other type before delegating to the
    /// comparer-based overload.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      FullProgressTableEntry @this = this;
      FullProgressTableEntry fullProgressTableEntry = obj as FullProgressTableEntry;

      if (fullProgressTableEntry == null)
      {
        return false;
      }
      else
        return @this.Equals(fullProgressTableEntry, comp);
    }

    /// <summary>
    /// Treats two NaN emptyWorkDays as equal, so an entry whose emptyWorkDays is NaN still equals
    /// itself. The stats are compared with their own Equals.
    /// </summary>
    public bool Equals(FullProgressTableEntry obj)
    {
      return
        this == null ?
          !((FullProgressTableEntry)obj != null)
        :
          (FullProgressTableEntry)obj != null &&
          _entryId == ((FullProgressTableEntry)obj)._entryId &&
          (
            _emptyWorkDays == ((FullProgressTableEntry)obj)._emptyWorkDays
              ? true
              :
                double.IsNaN(_emptyWorkDays) && double.IsNaN(((FullProgressTableEntry)obj)._emptyWorkDays)
          )
          &&
          _stats.Equals(((FullProgressTableEntry)obj)._stats);
    }

    /// <summary>
    /// Returns false for null or another type; otherwise it uses the NaN-tolerant
    /// Equals(FullProgressTableEntry).
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      FullProgressTableEntry fullProgressTableEntry = obj as FullProgressTableEntry;

      if (fullProgressTableEntry == null)
      {
        return false;
      }
      else
        return Equals(fullProgressTableEntry);
    }
  }

  /// <summary>
  /// One driving path activity: <c>act</c> (the activity id),
  /// <c>wasAdded</c> and <c>willBeRemoved</c>.
  /// </summary>
  [Serializable]
  [Struct]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public readonly partial struct DrivingPathActInfo : IEquatable<DrivingPathActInfo>, IComparable<DrivingPathActInfo>, System.IComparable, IStructuralEquatable, IStructuralComparable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int _act;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly bool _wasAdded;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly bool _willBeRemoved;

    /// <summary>
    /// The act value is exposed at field index 0, wasAdded at 1 and willBeRemoved at 2.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public int act
    { [DebuggerNonUserCode]
      get
      { return _act; }
    }

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public bool wasAdded
    { [DebuggerNonUserCode]
      get
      { return _wasAdded; }
    }

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public bool willBeRemoved
    { [DebuggerNonUserCode]
      get
      { return _willBeRemoved; }
    }

    /// <summary>
    /// Copies the three values into readonly fields, so a value of this struct cannot change after
    /// construction.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DrivingPathActInfo))]
    public DrivingPathActInfo(int act, bool wasAdded, bool willBeRemoved)
    {
      _act = act;
      _wasAdded = wasAdded;
      _willBeRemoved = willBeRemoved;
    }

    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<DrivingPathActInfo, string>, Unit, string, string, DrivingPathActInfo>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Orders by act, then wasAdded, then willBeRemoved, with false ordered before true. For
    /// example, (5, false, true) against (5, true, false) ties on act, and false &lt; true on
    /// wasAdded gives -1.
    /// </summary>
    public int CompareTo(DrivingPathActInfo obj)
    {
      int result = _act.CompareTo(obj._act);
      if (result != 0)
      {
        return result;
      }

      result = _wasAdded.CompareTo(obj._wasAdded);
      if (result != 0)
      {
        return result;
      }

      return _willBeRemoved.CompareTo(obj._willBeRemoved);
    }

    /// <summary>
    /// Unboxing throws NullReferenceException for null and InvalidCastException for a boxed value
    /// of another type.
    /// </summary>
    public int CompareTo(object obj)
    {
      return CompareTo((DrivingPathActInfo)obj);
    }

    /// <summary>
    /// Uses the same order as CompareTo(DrivingPathActInfo). The comp argument is never consulted,
    /// because every field compares through its own CompareTo.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      DrivingPathActInfo other = (DrivingPathActInfo)obj;

      int result = _act.CompareTo(other._act);
      if (result != 0)
      {
        return result;
      }

      result = _wasAdded.CompareTo(other._wasAdded);
      if (result != 0)
      {
        return result;
      }

      return _willBeRemoved.CompareTo(other._willBeRemoved);
    }

    /// <summary>
    /// Folds willBeRemoved and wasAdded as 0 or 1, then act, with the same mixing step as
    /// FullProgressTableEntry. For example, the first step with willBeRemoved true gives
    /// -1640531527 + 1 = -1640531526.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      int num;
      int num1 = 0;
      num1 = -1640531527 + (((bool)_willBeRemoved ? 1 : 0) + ((num1 << 6) + (num1 >> 2)));
      num1 = -1640531527 + (((bool)_wasAdded ? 1 : 0) + ((num1 << 6) + (num1 >> 2)));
      num = -1640531527 + (_act + ((num1 << 6) + (num1 >> 2)));

      return num;
    }

    public override int GetHashCode()
    {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// The comp argument is not used; the result is true only when all three fields match.
    /// </summary>
    public bool Equals(DrivingPathActInfo obj, IEqualityComparer comp)
    {
      return this._act == obj._act && this._wasAdded == obj._wasAdded ? this._willBeRemoved == obj._willBeRemoved : false;
    }

    /// <summary>
    /// Returns false for null or any value that is not a boxed DrivingPathActInfo, and unboxes
    /// otherwise.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      if (!(obj is DrivingPathActInfo))
      {
        return false;
      }
      else
      {
        DrivingPathActInfo other = (DrivingPathActInfo)obj;

        return Equals(other, comp);
      }
    }

    public bool Equals(DrivingPathActInfo obj)
    {
      return this._act == obj._act && this._wasAdded == obj._wasAdded ? this._willBeRemoved == obj._willBeRemoved : false;
    }

    public override bool Equals(object obj)
    {
      if (!(obj is DrivingPathActInfo))
      {
        return false;
      }
      else
        return Equals((DrivingPathActInfo)obj);
    }
  }

  /// <summary>
  /// Information about a driving path between two instants.
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed partial class DrivingPathInfo : IEquatable<DrivingPathInfo>, IComparable<DrivingPathInfo>, System.IComparable, IStructuralEquatable, IStructuralComparable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string _id;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal DateTime _start;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal DateTime _finish;

    /// <summary>
    /// A value option that is ValueNone or ValueSome of an index; the same applies to _finishIdx.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpValueOption<int> _startIdx;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpValueOption<int> _finishIdx;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal int _startInstant;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal int _finishInstant;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool _useBeforeNames;

    /// <summary>
    /// The constructor stores this array reference as given and the acts property returns the same
    /// reference, so anyone holding it shares its contents.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal DrivingPathActInfo[] _acts;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool _orderDiffersFromPrevious;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool _isPedantic;

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public string id
    { [DebuggerNonUserCode]
      get
      { return _id; }
    }

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public DateTime start
    { [DebuggerNonUserCode]
      get
      { return _start; }
    }

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public DateTime finish
    { [DebuggerNonUserCode]
      get
      { return _finish; }
    }

    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public FSharpValueOption<int> startIdx
    { [DebuggerNonUserCode]
      get
      { return _startIdx; }
    }

    [CompilationMapping(SourceConstructFlags.Field, 4)]
    public FSharpValueOption<int> finishIdx
    { [DebuggerNonUserCode]
      get
      { return _finishIdx; }
    }

    [CompilationMapping(SourceConstructFlags.Field, 5)]
    public int startInstant
    { [DebuggerNonUserCode]
      get
      { return _startInstant; }
    }

    [CompilationMapping(SourceConstructFlags.Field, 6)]
    public int finishInstant
    { [DebuggerNonUserCode]
      get
      { return _finishInstant; }
    }

    [CompilationMapping(SourceConstructFlags.Field, 7)]
    public bool useBeforeNames
    { [DebuggerNonUserCode]
      get
      { return _useBeforeNames; }
    }

    [CompilationMapping(SourceConstructFlags.Field, 8)]
    public DrivingPathActInfo[] acts
    { [DebuggerNonUserCode]
      get
      { return _acts; }
    }

    [CompilationMapping(SourceConstructFlags.Field, 9)]
    public bool orderDiffersFromPrevious
    { [DebuggerNonUserCode]
      get
      { return _orderDiffersFromPrevious; }
    }

    [CompilationMapping(SourceConstructFlags.Field, 10)]
    public bool isPedantic
    { [DebuggerNonUserCode]
      get
      { return _isPedantic; }
    }

    /// <summary>
    /// Assigns all eleven values unchanged, without validation. DynamicDependency plays the same
    /// trimming role as it does for the other records.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DrivingPathInfo))]
    public DrivingPathInfo(string id, DateTime start, DateTime finish, FSharpValueOption<int> startIdx, FSharpValueOption<int> finishIdx, int startInstant, int finishInstant, bool useBeforeNames, DrivingPathActInfo[] acts, bool orderDiffersFromPrevious, bool isPedantic)
    {
      _id = id;
      _start = start;
      _finish = finish;
      _startIdx = startIdx;
      _finishIdx = finishIdx;
      _startInstant = startInstant;
      _finishInstant = finishInstant;
      _useBeforeNames = useBeforeNames;
      _acts = acts;
      _orderDiffersFromPrevious = orderDiffersFromPrevious;
      _isPedantic = isPedantic;
    }

    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<DrivingPathInfo, string>, Unit, string, string, DrivingPathInfo>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Compares id ordinally, so "a" sorts before "b" whatever the start values are. It then
    /// compares start with DateTime.Compare. Only when both tie does DrivingPathInfoCompare order
    /// the remaining fields. A null argument returns 1.
    /// </summary>
    public int CompareTo(DrivingPathInfo obj)
    {
      if (this == null)
      {
        return obj == null ? 0 : -1;
      }
      else if (obj == null)
      {
        return 1;
      }

      int result = string.CompareOrdinal(_id, obj._id);
      if (result != 0)
      {
        return result;
      }

      result = DateTime.Compare(_start, obj._start);
      if (result != 0)
      {
        return result;
      }

      return DrivingPathInfoCompare(this, obj, null);
    }

    public int CompareTo(object obj)
    {
      return CompareTo((DrivingPathInfo)obj);
    }

    /// <summary>
    /// Settles id and start the same way as CompareTo(DrivingPathInfo), then passes comp to
    /// DrivingPathInfoCompareWith for the remaining fields.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      DrivingPathInfo other = (DrivingPathInfo)obj;

      if (this == null)
      {
        return (DrivingPathInfo)obj == null ? 0 : -1;
      }
      else if ((DrivingPathInfo)obj == null)
      {
        return 1;
      }

      int result = string.CompareOrdinal(_id, other._id);
      if (result != 0)
      {
        return result;
      }

      result = DateTime.Compare(_start, other._start);
      if (result != 0)
      {
        return result;
      }

      return DrivingPathInfoCompareWith(comp, this, other, null);
    }

    /// <summary>
    /// The whole hash comes from DrivingPathInfoHash, which receives the comparer.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      return this == null ? 0 : DrivingPathInfoHash(comp, this, null);
    }

    public sealed override int GetHashCode()
    {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Checks id with ordinal string.Equals, then start and finish, before calling
    /// DrivingPathInfoEquals with comp. The later fields are compared only when these three match.
    /// DateTime equality compares ticks only, so two instants with different Kind but equal ticks
    /// pass this check.
    /// </summary>
    public bool Equals(DrivingPathInfo obj, IEqualityComparer comp)
    {
      return
        this == null ?
          !((DrivingPathInfo)obj != null)
        :
          (DrivingPathInfo)obj != null && string.Equals(_id, ((DrivingPathInfo)obj)._id) && DateTime.Equals(_start, ((DrivingPathInfo)obj)._start) && DateTime.Equals(_finish, ((DrivingPathInfo)obj)._finish) ? DrivingPathInfoEquals(this, (DrivingPathInfo)obj, comp, null) : false;
    }

    /// <summary>
    /// Returns false for null or another type before delegating to the comparer-based Equals.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      DrivingPathInfo @this = this;
      DrivingPathInfo drivingPathInfo = obj as DrivingPathInfo;

      if (drivingPathInfo == null)
      {
        return false;
      }
      else
        return @this.Equals(drivingPathInfo, comp);
    }

    /// <summary>
    /// Applies the same id, start and finish checks, then passes
    /// LanguagePrimitives.GenericEqualityERComparer to DrivingPathInfoEquals instead of a
    /// caller-supplied comparer.
    /// </summary>
    public bool Equals(DrivingPathInfo obj)
    {
      return
        this == null ?
          !((DrivingPathInfo)obj != null)
        :
          (DrivingPathInfo)obj != null && string.Equals(_id, ((DrivingPathInfo)obj)._id) && DateTime.Equals(_start, ((DrivingPathInfo)obj)._start) && DateTime.Equals(_finish, ((DrivingPathInfo)obj)._finish) ? DrivingPathInfoEquals(this, (DrivingPathInfo)obj, LanguagePrimitives.GenericEqualityERComparer, null) : false;
    }

    /// <summary>
    /// Returns false for null or another type; otherwise it uses Equals(DrivingPathInfo).
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      DrivingPathInfo drivingPathInfo = obj as DrivingPathInfo;

      if (drivingPathInfo == null)
      {
        return false;
      }
      else
        return Equals(drivingPathInfo);
    }
  }

  /// <summary>
  /// A number of paths: either <c>Num</c> with the count, or <c>Overflow</c>.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
  [Struct]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [CompilationMapping(SourceConstructFlags.SumType)]
  public readonly partial struct NumPaths : IEquatable<NumPaths>, IComparable<NumPaths>, System.IComparable, IStructuralEquatable, IStructuralComparable
  {
    /// <summary>
    /// Holds the count for the Num case.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int item;

    /// <summary>
    /// Holds the case discriminator; NewNum leaves it at its zero default.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int _tag;

    /// <summary>
    /// Builds the value from default(NumPaths) and writes only item, so _tag stays zero.
    /// Unsafe.AsRef is needed because item is readonly and cannot be assigned outside a
    /// constructor.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    [DebuggerNonUserCode]
    public static NumPaths NewNum(int item)
    {
      NumPaths unionCase;
      unionCase = default(NumPaths);
      Unsafe.AsRef(in unionCase.item) = item;
      return unionCase;
    }

    /// <summary>
    /// Reports whether Tag is 0, the case index that the attribute gives to Num.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsNum
    {
      [DebuggerNonUserCode]
      get
      {
        return Tag == 0;
      }
    }

    /// <summary>
    /// The attribute on the getter marks this property as union case 1.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static NumPaths Overflow
    {
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      [DebuggerNonUserCode]
      get
      {
        // Builds a fresh value through the single-int constructor with 1 on every read; it carries
        // no count.
        return new NumPaths(1);
      }
    }
  }
  }
}
