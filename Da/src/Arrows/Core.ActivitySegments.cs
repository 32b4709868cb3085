/*
 * Defines immutable value records for arrow impacts, two-segment activity layouts and progress
 * arrows, plus the Path and Activity cases of the GanttRowType union. Each record checks equality
 * field by field in declaration order and hashes by folding its fields in reverse order through
 * the same shift-and-add step. ScheduledActivitySegments stores raw position markers, using
 * int.MinValue and int.MaxValue to switch parts off, and derives its visible intervals only when
 * they are read. Canonicalize maps out-of-range markers onto those values so that layouts which
 * draw the same way also compare and hash the same.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Controls;
using Microsoft.FSharp.Core;

namespace Da.Arrows {
  public static partial class Core {
    public readonly partial struct ArrowImpactfulness: IEquatable<ArrowImpactfulness>, IStructuralEquatable, IComparable<ArrowImpactfulness>, IComparable, IStructuralComparable {
      /// <summary>
      /// Anything that is not an ArrowImpactfulness, null included, is unequal. A match is unboxed
      /// and passed to the typed overload that takes the comparer.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) {
        if (obj is ArrowImpactfulness) {
          ArrowImpactfulness other = (ArrowImpactfulness)obj;
          return Equals(other, comp);
        }
        return false;
      }

      /// <summary>
      /// Equality rests on _tag alone, and no other state is compared.
      /// </summary>
      public bool Equals(ArrowImpactfulness obj) => _tag == obj._tag;

      /// <summary>
      /// Uses the same guard as the comparer overload: null and other types give false, otherwise
      /// the unboxed value goes to the _tag comparison.
      /// </summary>
      public override bool Equals(object obj) {
        if (obj is ArrowImpactfulness)
          return Equals((ArrowImpactfulness)obj);
        return false;
      }
    }

    /// <summary>
    /// Record of an impactfulness, an interval and an exclusion flag. It implements only the
    /// equality interfaces, so it has equality and hashing over all three fields but no ordering.
    /// </summary>
    [Serializable]
    [Struct]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public readonly struct ArrowImpact: IEquatable<ArrowImpact>, IStructuralEquatable {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ArrowImpactfulness _impactfulness;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly IntCoordinateInterval _interval;

      /// <summary>
      /// Set only by the constructor. It takes part in both equality and hashing, so two impacts
      /// with the same impactfulness and interval still differ when only this flag differs.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly bool _wasExcluded;

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public ArrowImpactfulness impactfulness {
        [DebuggerNonUserCode]
        get => _impactfulness;
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public IntCoordinateInterval interval {
        [DebuggerNonUserCode]
        get => _interval;
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public bool wasExcluded {
        [DebuggerNonUserCode]
        get => _wasExcluded;
      }

      /// <summary>
      /// Stores the three values as given, with no checks. The DynamicDependency attribute keeps
      /// every field and property of the type from being trimmed, so reflection-based formatting
      /// such as ToString can still reach them.
      /// </summary>
      [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties,
                                                         typeof(ArrowImpact))]
      public ArrowImpact(ArrowImpactfulness impactfulness, IntCoordinateInterval interval, bool wasExcluded) {
        _impactfulness = impactfulness;
        _interval = interval;
        _wasExcluded = wasExcluded;
      }

      /// <summary>
      /// Renders the record through F# "%+A" structured formatting, which prints field names
      /// alongside their values.
      /// </summary>
      public override string ToString() =>
          ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ArrowImpact, string>>(new PrintfFormat<FSharpFunc<ArrowImpact, string>, Unit, string, string, ArrowImpact>("%+A")).Invoke(this);

      /// <summary>
      /// Starts from 0 and folds each field as num = C + (fieldHash + (num &lt;&lt; 6) + (num
      /// &gt;&gt; 2)), with C the fixed constant below, in the order wasExcluded, interval,
      /// impactfulness. unchecked lets the sum wrap instead of throwing; for example, a true flag
      /// makes the first step C + 1.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        int num = 0;
        num = unchecked(-1640531527 + ((_wasExcluded ? 1 : 0) + ((num << 6) + (num >> 2))));
        num = unchecked(-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IntCoordinateInterval>(comp, _interval) + ((num << 6) + (num >> 2))));
        // currentHash holds the same constant as the other steps. The impactfulness supplies its
        // own comparer-aware hash for the final fold.
        int currentHash = -1640531527;
        ArrowImpactfulness arrowImpactfulness = _impactfulness;
        num = unchecked(currentHash + (arrowImpactfulness.GetHashCode(comp) + ((num << 6) + (num >> 2))));
        return num;
      }

      /// <summary>
      /// Hashes with the F# generic equality comparer, so the result matches the comparer-based
      /// overload called with that comparer.
      /// </summary>
      public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

      /// <summary>
      /// Checks impactfulness first, then the interval through the supplied comparer, then the
      /// flag. The first mismatch returns false, so later fields are not examined.
      /// </summary>
      public bool Equals(ArrowImpact obj, IEqualityComparer comp) {
        ArrowImpactfulness arrowImpactfulness = _impactfulness;
        ArrowImpactfulness other = obj._impactfulness;
        if (arrowImpactfulness.Equals(other, comp)) {
          if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IntCoordinateInterval>(comp, _interval, obj._interval))
            return _wasExcluded == obj._wasExcluded;
          return false;
        }
        return false;
      }

      /// <summary>
      /// Null and values of other types give false. Otherwise the unboxed record goes to the
      /// comparer overload above.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) {
        if (obj is ArrowImpact) {
          ArrowImpact other = (ArrowImpact)obj;
          return Equals(other, comp);
        }
        return false;
      }

      /// <summary>
      /// Checks the fields in the same order as the comparer overload, but compares the interval
      /// with F# default structural equality instead of a caller's comparer.
      /// </summary>
      public bool Equals(ArrowImpact obj) {
        ArrowImpactfulness arrowImpactfulness = _impactfulness;
        if (arrowImpactfulness.Equals(obj._impactfulness)) {
          if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IntCoordinateInterval>(_interval, obj._interval))
            return _wasExcluded == obj._wasExcluded;
          return false;
        }
        return false;
      }

      /// <summary>
      /// Null and other types give false, without any cast being attempted.
      /// </summary>
      public override bool Equals(object obj) => obj is ArrowImpact && Equals((ArrowImpact)obj);
    }

    /// <summary>
    /// Layout of an activity inside an extent. A first segment runs from extentStart up to
    /// firstSegmentFinish, a second runs from secondSegmentStart up to extentFinish, a connector
    /// bridges any gap between them, and a split point divides the first segment into left and
    /// right parts. The markers are kept raw and are clamped to the extent on every read.
    /// </summary>
    [Serializable]
    [Struct]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public readonly struct ScheduledActivitySegments: IEquatable<ScheduledActivitySegments>, IStructuralEquatable, IComparable<ScheduledActivitySegments>, IComparable, IStructuralComparable {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _extentStart;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _extentFinish;

      /// <summary>
      /// If this is below extentStart, FirstSegment is empty; if it is above extentFinish, it is
      /// cut down to extentFinish. int.MinValue is the usual way to suppress the first segment.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _firstSegmentFinish;

      /// <summary>
      /// If this is above extentFinish, SecondSegment is empty; if it is below extentStart, it is
      /// raised to extentStart. int.MaxValue is the usual way to suppress the second segment.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _secondSegmentStart;

      /// <summary>
      /// Split point inside the first segment. int.MinValue leaves the whole first segment on the
      /// right side, and int.MaxValue leaves it all on the left.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _firstSegmentSplit;

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public int extentStart {
        [DebuggerNonUserCode]
        get => _extentStart;
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public int extentFinish {
        [DebuggerNonUserCode]
        get => _extentFinish;
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public int firstSegmentFinish {
        [DebuggerNonUserCode]
        get => _firstSegmentFinish;
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public int secondSegmentStart {
        [DebuggerNonUserCode]
        get => _secondSegmentStart;
      }

      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public int firstSegmentSplit {
        [DebuggerNonUserCode]
        get => _firstSegmentSplit;
      }

      /// <summary>
      /// Stores all five values unchecked. Nothing here requires extentStart &lt;= extentFinish or
      /// markers inside the extent; Canonicalize is what normalises the markers.
      /// </summary>
      [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties,
                                                         typeof(ScheduledActivitySegments))]
      public ScheduledActivitySegments(int extentStart, int extentFinish, int firstSegmentFinish, int secondSegmentStart, int firstSegmentSplit) {
        _extentStart = extentStart;
        _extentFinish = extentFinish;
        _firstSegmentFinish = firstSegmentFinish;
        _secondSegmentStart = secondSegmentStart;
        _firstSegmentSplit = firstSegmentSplit;
      }

      public override string ToString() =>
          ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ScheduledActivitySegments, string>>(new PrintfFormat<FSharpFunc<ScheduledActivitySegments, string>, Unit, string, string, ScheduledActivitySegments>("%+A")).Invoke(this);

      /// <summary>
      /// Orders lexicographically by extentStart, extentFinish, firstSegmentFinish,
      /// secondSegmentStart, then firstSegmentSplit, and the first difference decides. Using &gt;
      /// and &lt; rather than subtraction avoids overflow with the int.MinValue and int.MaxValue
      /// markers. Example: (10,50,…) against (10,60,…) returns -1 at extentFinish.
      /// </summary>
      public int CompareTo(ScheduledActivitySegments obj) {
        int num1 = _extentStart;
        int num2 = obj._extentStart;
        int num3 = num1 > num2 ? 1 : (num1 < num2 ? -1 : 0);
        if (num3 < 0)
          return num3;
        if (num3 > 0)
          return num3;
        num2 = _extentFinish;
        int num4 = obj._extentFinish;
        int num5 = num2 > num4 ? 1 : (num2 < num4 ? -1 : 0);
        if (num5 < 0)
          return num5;
        if (num5 > 0)
          return num5;
        num4 = _firstSegmentFinish;
        int num6 = obj._firstSegmentFinish;
        int num7 = num4 > num6 ? 1 : (num4 < num6 ? -1 : 0);
        if (num7 < 0)
          return num7;
        if (num7 > 0)
          return num7;
        num6 = _secondSegmentStart;
        int num8 = obj._secondSegmentStart;
        int num9 = num6 > num8 ? 1 : (num6 < num8 ? -1 : 0);
        if (num9 < 0)
          return num9;
        if (num9 > 0)
          return num9;
        num8 = _firstSegmentSplit;
        int num10 = obj._firstSegmentSplit;
        return num8 > num10 ? 1 : (num8 < num10 ? -1 : 0);
      }

      /// <summary>
      /// The unboxing cast throws InvalidCastException for other types and NullReferenceException
      /// for null, instead of treating null as smaller.
      /// </summary>
      public int CompareTo(object obj) => CompareTo((ScheduledActivitySegments)obj);

      /// <summary>
      /// Uses the same field order and the same throwing cast as the typed CompareTo. All fields
      /// are ints, so they are compared directly.
      /// </summary>
      public int CompareTo(object obj, IComparer comp) {
        ScheduledActivitySegments other = (ScheduledActivitySegments)obj;
        int num1 = _extentStart;
        int num2 = other._extentStart;
        int num3 = num1 > num2 ? 1 : (num1 < num2 ? -1 : 0);
        if (num3 < 0)
          return num3;
        if (num3 > 0)
          return num3;
        num2 = _extentFinish;
        int num4 = other._extentFinish;
        int num5 = num2 > num4 ? 1 : (num2 < num4 ? -1 : 0);
        if (num5 < 0)
          return num5;
        if (num5 > 0)
          return num5;
        num4 = _firstSegmentFinish;
        int num6 = other._firstSegmentFinish;
        int num7 = num4 > num6 ? 1 : (num4 < num6 ? -1 : 0);
        if (num7 < 0)
          return num7;
        if (num7 > 0)
          return num7;
        num6 = _secondSegmentStart;
        int num8 = other._secondSegmentStart;
        int num9 = num6 > num8 ? 1 : (num6 < num8 ? -1 : 0);
        if (num9 < 0)
          return num9;
        if (num9 > 0)
          return num9;
        num8 = _firstSegmentSplit;
        int num10 = other._firstSegmentSplit;
        return num8 > num10 ? 1 : (num8 < num10 ? -1 : 0);
      }

      /// <summary>
      /// Runs the shared fold from firstSegmentSplit back to extentStart, so extentStart is mixed
      /// in last. Equal records always hash alike, but records that differ only in out-of-range
      /// markers do not unless they are canonicalised first.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        int num = 0;
        num = unchecked(-1640531527 + (_firstSegmentSplit + ((num << 6) + (num >> 2))));
        num = unchecked(-1640531527 + (_secondSegmentStart + ((num << 6) + (num >> 2))));
        num = unchecked(-1640531527 + (_firstSegmentFinish + ((num << 6) + (num >> 2))));
        num = unchecked(-1640531527 + (_extentFinish + ((num << 6) + (num >> 2))));
        num = unchecked(-1640531527 + (_extentStart + ((num << 6) + (num >> 2))));
        return num;
      }

      /// <summary>
      /// Hashes with the F# generic equality comparer, which agrees with the comparer-based
      /// overload.
      /// </summary>
      public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

      /// <summary>
      /// Plain int equality across all five fields, in declaration order.
      /// </summary>
      public bool Equals(ScheduledActivitySegments obj, IEqualityComparer comp) {
        if (_extentStart == obj._extentStart) {
          if (_extentFinish == obj._extentFinish) {
            if (_firstSegmentFinish == obj._firstSegmentFinish) {
              if (_secondSegmentStart == obj._secondSegmentStart)
                return _firstSegmentSplit == obj._firstSegmentSplit;
              return false;
            }
            return false;
          }
          return false;
        }
        return false;
      }

      /// <summary>
      /// Null and other types give false. Otherwise the unboxed record goes to the overload above.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) {
        if (obj is ScheduledActivitySegments) {
          ScheduledActivitySegments other = (ScheduledActivitySegments)obj;
          return Equals(other, comp);
        }
        return false;
      }

      /// <summary>
      /// Always built from the two stored ends, even when extentStart is greater than extentFinish.
      /// </summary>
      public IntCoordinateInterval Extent {
        get => new IntCoordinateInterval(_extentStart, _extentFinish);
      }

      /// <summary>
      /// Runs from extentStart to the smaller of extentFinish and firstSegmentFinish. Example: with
      /// extent 10..50, a finish of 30 gives 10..30, int.MaxValue gives 10..50, and int.MinValue
      /// gives Empty.
      /// </summary>
      public IntCoordinateInterval FirstSegment {
        get {
          if (_firstSegmentFinish < _extentStart)
            return IntCoordinateInterval.Empty;
          int start = _extentStart;
          int finish1 = _extentFinish;
          int finish2 = _firstSegmentFinish;
          int finish = finish1 < finish2 ? finish1 : finish2;
          return new IntCoordinateInterval(start, finish);
        }
      }

      /// <summary>
      /// Keeps the first segment's start and lowers its finish to the split when the split is
      /// smaller. Example: 10..30 with split 20 gives 10..20.
      /// </summary>
      public IntCoordinateInterval FirstSegmentLeft {
        get {
          var firstSegment = FirstSegment;
          IntCoordinateInterval intCoordinateInterval = firstSegment;
          int finish1 = intCoordinateInterval.Finish;
          int finish2 = _firstSegmentSplit;
          int finish = finish1 < finish2 ? finish1 : finish2;
          return intCoordinateInterval.WithFinish(finish);
        }
      }

      /// <summary>
      /// Keeps the first segment's finish and raises its start to the split when the split is
      /// larger. Example: 10..30 with split 20 gives 20..30; with split int.MinValue the whole
      /// segment stays.
      /// </summary>
      public IntCoordinateInterval FirstSegmentRight {
        get {
          var firstSegment = FirstSegment;
          IntCoordinateInterval intCoordinateInterval = firstSegment;
          int start1 = intCoordinateInterval.Start;
          int start2 = _firstSegmentSplit;
          int start = start1 < start2 ? start2 : start1;
          return intCoordinateInterval.WithStart(start);
        }
      }

      /// <summary>
      /// Runs from the larger of extentStart and secondSegmentStart to extentFinish. int.MaxValue
      /// gives Empty whenever extentFinish is below int.MaxValue.
      /// </summary>
      public IntCoordinateInterval SecondSegment {
        get {
          if (_secondSegmentStart > _extentFinish)
            return IntCoordinateInterval.Empty;
          int start1 = _extentStart;
          int start2 = _secondSegmentStart;
          int start = start1 < start2 ? start2 : start1;
          return new IntCoordinateInterval(start, _extentFinish);
        }
      }

      /// <summary>
      /// Exists only when the first segment finishes strictly before the second starts; both ends
      /// are clamped into the extent. Example: extent 10..50, first finish 20, second start 35
      /// gives 20..35.
      /// </summary>
      public IntCoordinateInterval Connector {
        get {
          if (_firstSegmentFinish >= _secondSegmentStart)
            return IntCoordinateInterval.Empty;
          int start1 = _extentStart;
          int start2 = _firstSegmentFinish;
          int start = start1 < start2 ? start2 : start1;
          int finish1 = _extentFinish;
          int finish2 = _secondSegmentStart;
          int finish = finish1 < finish2 ? finish1 : finish2;
          return new IntCoordinateInterval(start, finish);
        }
      }

      /// <summary>
      /// Returns a copy with the extent unchanged and each marker either kept or replaced by
      /// int.MinValue or int.MaxValue. Markers outside the extent on the same side then become
      /// identical: with extentStart 10, first finishes of 5 and 7 both become int.MinValue.
      /// </summary>
      public ScheduledActivitySegments Canonicalize() {
        int start = _extentStart;
        int finish = _extentFinish;
        int num1 = _extentStart;
        int num2 = _extentFinish;
        int num3 = _firstSegmentFinish;
        int firstSegmentFinish;
        // The comparisons are strict, so a marker equal to extentStart or extentFinish is kept as
        // it is.
        if (num3 < num1)
          firstSegmentFinish = int.MinValue;
        else if (num3 > num2)
          firstSegmentFinish = int.MaxValue;
        else
          firstSegmentFinish = num3;
        num1 = _extentStart;
        num2 = _extentFinish;
        int num4 = _secondSegmentStart;
        int secondSegmentStart;
        if (num4 < num1)
          secondSegmentStart = int.MinValue;
        else if (num4 > num2)
          secondSegmentStart = int.MaxValue;
        else
          secondSegmentStart = num4;
        // The split is judged against extentStart and the first segment's clamped finish,
        // max(firstSegmentFinish, extentStart) limited to extentFinish. Example: extent 10..50
        // with a first finish of 60 gives an upper bound of 50.
        num1 = _extentStart;
        int num5 = _extentStart;
        int num6 = _extentFinish;
        int num7 = _firstSegmentFinish;
        int num8 = num7 < num5 ? num5 : num7;
        int num9 = num8;
        int num10;
        if (num9 < num6)
          num10 = num9;
        else
          num10 = num6;
        num2 = num10;
        num4 = _firstSegmentSplit;
        int firstSegmentSplit;
        // The bounds here are inclusive: a split at or below the segment start becomes
        // int.MinValue, and one at or beyond its finish becomes int.MaxValue. Example: segment
        // 10..30 turns split 10 into int.MinValue and split 35 into int.MaxValue, but keeps 20.
        if (num4 <= num1)
          firstSegmentSplit = int.MinValue;
        else if (num4 >= num2)
          firstSegmentSplit = int.MaxValue;
        else
          firstSegmentSplit = num4;
        return new ScheduledActivitySegments(start, finish, firstSegmentFinish, secondSegmentStart, firstSegmentSplit);
      }

      /// <summary>
      /// Only a first segment, start..finish; int.MaxValue keeps the second segment off, and a
      /// split of int.MinValue puts the whole segment on the right side.
      /// </summary>
      public static ScheduledActivitySegments OnlyFirstSegmentRight(int start, int finish) => new ScheduledActivitySegments(start, finish, finish, int.MaxValue, int.MinValue);

      /// <summary>
      /// Like OnlyFirstSegmentRight, but the caller's split divides the segment into left and right
      /// parts.
      /// </summary>
      public static ScheduledActivitySegments OnlyFirstSegment(int start, int finish, int split) => new ScheduledActivitySegments(start, finish, finish, int.MaxValue, split);

      /// <summary>
      /// A first finish of int.MinValue empties the first segment, and the second segment covers
      /// start..finish.
      /// </summary>
      public static ScheduledActivitySegments OnlySecondSegment(int start, int finish) => new ScheduledActivitySegments(start, finish, int.MinValue, start, int.MinValue);

      /// <summary>
      /// The first segment is suppressed and the second starts no earlier than extentStart, so the
      /// connector spans the gap. Example: extent 10..50 with segment2Start 30 gives connector
      /// 10..30 and second segment 30..50.
      /// </summary>
      public static ScheduledActivitySegments SecondSegmentWithConnector(int extentStart, int extentFinish, int segment2Start) => new ScheduledActivitySegments(extentStart, extentFinish, int.MinValue, extentStart < segment2Start ? segment2Start : extentStart, int.MinValue);

      /// <summary>
      /// The extent spans segment1Start..segment2Finish, and a split of int.MinValue keeps the
      /// whole first segment on the right. Example: (10,20,35,50) gives first 10..20, connector
      /// 20..35 and second 35..50.
      /// </summary>
      public static ScheduledActivitySegments BothSegments(int segment1Start, int segment1Finish, int segment2Start, int segment2Finish) => new ScheduledActivitySegments(segment1Start, segment2Finish, segment1Finish, segment2Start, int.MinValue);

      /// <summary>
      /// Same layout as the four-argument overload, with the caller's split inside the first
      /// segment.
      /// </summary>
      public static ScheduledActivitySegments BothSegments(int segment1Start, int segment1Finish, int segment1Split, int segment2Start, int segment2Finish) => new ScheduledActivitySegments(segment1Start, segment2Finish, segment1Finish, segment2Start, segment1Split);

      /// <summary>
      /// Same five int comparisons as the comparer overload; the first mismatch returns false.
      /// </summary>
      public bool Equals(ScheduledActivitySegments obj) {
        if (_extentStart == obj._extentStart) {
          if (_extentFinish == obj._extentFinish) {
            if (_firstSegmentFinish == obj._firstSegmentFinish) {
              if (_secondSegmentStart == obj._secondSegmentStart)
                return _firstSegmentSplit == obj._firstSegmentSplit;
              return false;
            }
            return false;
          }
          return false;
        }
        return false;
      }

      /// <summary>
      /// Null and other types give false, without any cast being attempted.
      /// </summary>
      public override bool Equals(object obj) => obj is ScheduledActivitySegments && Equals((ScheduledActivitySegments)obj);
    }

    /// <summary>
    /// Record of two x positions, an impact interval and a count of working minutes for that
    /// interval. It has equality and hashing over all four fields but no ordering.
    /// </summary>
    [Serializable]
    [Struct]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public readonly struct ScheduleProgressArrow: IEquatable<ScheduleProgressArrow>, IStructuralEquatable {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _x1;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _x2;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly IntCoordinateInterval _impactInterval;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _impactIntervalWorkingMins;

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public int x1 {
        [DebuggerNonUserCode]
        get => _x1;
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public int x2 {
        [DebuggerNonUserCode]
        get => _x2;
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public IntCoordinateInterval impactInterval {
        [DebuggerNonUserCode]
        get => _impactInterval;
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public int impactIntervalWorkingMins {
        [DebuggerNonUserCode]
        get => _impactIntervalWorkingMins;
      }

      /// <summary>
      /// Stores the four values unchecked; nothing ties x1 or x2 to the impact interval.
      /// DynamicDependency keeps the fields and properties available to reflection.
      /// </summary>
      [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties,
                                                         typeof(ScheduleProgressArrow))]
      public ScheduleProgressArrow(int x1, int x2, IntCoordinateInterval impactInterval, int impactIntervalWorkingMins) {
        _x1 = x1;
        _x2 = x2;
        _impactInterval = impactInterval;
        _impactIntervalWorkingMins = impactIntervalWorkingMins;
      }

      public override string ToString() =>
          ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ScheduleProgressArrow, string>>(new PrintfFormat<FSharpFunc<ScheduleProgressArrow, string>, Unit, string, string, ScheduleProgressArrow>("%+A")).Invoke(this);

      /// <summary>
      /// Runs the shared fold in the order impactIntervalWorkingMins, impactInterval, x2, x1. The
      /// interval is hashed through the supplied comparer.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        int num = 0;
        num = unchecked(-1640531527 + (_impactIntervalWorkingMins + ((num << 6) + (num >> 2))));
        num = unchecked(-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IntCoordinateInterval>(comp, _impactInterval) + ((num << 6) + (num >> 2))));
        num = unchecked(-1640531527 + (_x2 + ((num << 6) + (num >> 2))));
        num = unchecked(-1640531527 + (_x1 + ((num << 6) + (num >> 2))));
        return num;
      }

      public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

      /// <summary>
      /// Checks x1, x2, the interval through the comparer, then the minutes, and stops at the first
      /// mismatch.
      /// </summary>
      public bool Equals(ScheduleProgressArrow obj, IEqualityComparer comp) {
        if (_x1 == obj._x1) {
          if (_x2 == obj._x2) {
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IntCoordinateInterval>(comp, _impactInterval, obj._impactInterval))
              return _impactIntervalWorkingMins == obj._impactIntervalWorkingMins;
            return false;
          }
          return false;
        }
        return false;
      }

      /// <summary>
      /// Null and values of other types give false. Otherwise the unboxed record goes to the
      /// comparer overload above.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) {
        if (obj is ScheduleProgressArrow) {
          ScheduleProgressArrow other = (ScheduleProgressArrow)obj;
          return Equals(other, comp);
        }
        return false;
      }

      /// <summary>
      /// Checks the fields in the same order, but compares the interval with F# default structural
      /// equality.
      /// </summary>
      public bool Equals(ScheduleProgressArrow obj) {
        if (_x1 == obj._x1) {
          if (_x2 == obj._x2) {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IntCoordinateInterval>(_impactInterval, obj._impactInterval))
              return _impactIntervalWorkingMins == obj._impactIntervalWorkingMins;
            return false;
          }
          return false;
        }
        return false;
      }

      /// <summary>
      /// Null and other types give false, without any cast being attempted.
      /// </summary>
      public override bool Equals(object obj) => obj is ScheduleProgressArrow && Equals((ScheduleProgressArrow)obj);
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Size = 1, CharSet = CharSet.Auto)]
    [Struct]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public readonly partial struct GanttRowType: IEquatable<GanttRowType>, IStructuralEquatable, IComparable<GanttRowType>, IComparable, IStructuralComparable {
      /// <summary>
      /// Union case number. The static properties below construct values with 0 for Path and 1 for
      /// Activity.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;

      /// <summary>
      /// Builds a new value with case number 0 on every read. Being a struct, it has no shared
      /// instance to guard.
      /// </summary>
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static GanttRowType Path {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        [DebuggerNonUserCode]
        get => new GanttRowType(0);
      }

      /// <summary>
      /// Tests Tag against 0, the number Path is built with.
      /// </summary>
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsPath {
        [DebuggerNonUserCode]
        get => Tag == 0;
      }

      /// <summary>
      /// Builds a new value with case number 1 on every read, so IsPath is false for it.
      /// </summary>
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static GanttRowType Activity {
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        [DebuggerNonUserCode]
        get => new GanttRowType(1);
      }
    }
  }
}
