/*
 * Defines three immutable value types for a Gantt layout that mixes WBS nodes and activity rows: a
 * four-integer record for one WBS node, a record that bundles the row tables and flat arrays for a
 * whole tree, and a tag-based union of activity column kinds. None of them compute anything beyond
 * storing, comparing, hashing and printing their contents. Equality and hashing go field by field,
 * and the two structs also order field by field, so equal contents always give equal results
 * whichever instance is used.
 */
namespace Da;

using System;
using System.Collections;
using UtilFs.Collections;
using Microsoft.FSharp.Core;

public static partial class Gantt
{
  /// <summary>
  /// One WBS node's row id, its parent's row id and a start/length pair, as a value type with
  /// structural equality, hashing and lexicographic ordering.
  /// </summary>
  [Serializable]
  [Struct]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public readonly struct WbsNodeStructureInfo : IEquatable<WbsNodeStructureInfo>, IStructuralEquatable, IComparable<WbsNodeStructureInfo>, IComparable, IStructuralComparable
  {
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public int rowId { get; }
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public int parentRowId { get; }
    /// <summary>
    /// The start and length are stored exactly as given; nothing here checks that either is
    /// non-negative or that they fit any array.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public int activitySegmentStart { get; }
    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public int activitySegmentLength { get; }

    [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
        | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
        | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
        | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(WbsNodeStructureInfo))]
    public WbsNodeStructureInfo(int rowId, int parentRowId, int activitySegmentStart, int activitySegmentLength) {
      this.rowId = rowId;
      this.parentRowId = parentRowId;
      this.activitySegmentStart = activitySegmentStart;
      this.activitySegmentLength = activitySegmentLength;
    }
    /// <summary>
    /// Prints with the F# "%+A" structured format, so the output shows each field by name.
    /// </summary>
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<WbsNodeStructureInfo, string>, Unit, string, string, WbsNodeStructureInfo>("%+A")).Invoke(this);
    /// <summary>
    /// Orders by rowId, then parentRowId, then activitySegmentStart, then activitySegmentLength,
    /// and returns the first non-zero result. For example, (1,5,0,2) against (1,3,9,9) ties on
    /// rowId, then 5 &gt; 3 gives a positive result, and the later fields are never looked at.
    /// </summary>
    public int CompareTo(WbsNodeStructureInfo obj) { int n = rowId.CompareTo(obj.rowId); if (n < 0) { return n; } else if (n > 0) { return n; } else { n = parentRowId.CompareTo(obj.parentRowId); if (n < 0) { return n; } else if (n > 0) { return n; } else { n = activitySegmentStart.CompareTo(obj.activitySegmentStart); if (n < 0) { return n; } else if (n > 0) { return n; } else { return activitySegmentLength.CompareTo(obj.activitySegmentLength); } } } }
    /// <summary>
    /// Unboxes without a type check, so passing another type throws InvalidCastException and
    /// passing null throws NullReferenceException.
    /// </summary>
    public int CompareTo(object obj) => CompareTo((WbsNodeStructureInfo)obj);
    /// <summary>
    /// The supplied comparer is ignored, so this gives the same order as the typed CompareTo.
    /// </summary>
    public int CompareTo(object obj, IComparer comp) => CompareTo((WbsNodeStructureInfo)obj);
    /// <summary>
    /// Folds the fields in reverse declaration order, starting from 0. Each step shifts the running
    /// value left by 6 and right by 2, adds the field and adds the fixed constant. The arithmetic
    /// is unchecked, so it wraps on overflow instead of throwing.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) { var h = 0; h = -1640531527 + (activitySegmentLength + ((h << 6) + (h >> 2))); h = -1640531527 + (activitySegmentStart + ((h << 6) + (h >> 2))); h = -1640531527 + (parentRowId + ((h << 6) + (h >> 2))); h = -1640531527 + (rowId + ((h << 6) + (h >> 2))); return h; }
    public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    /// <summary>
    /// The comparer is ignored; all four ints are compared directly, the same as the typed Equals.
    /// </summary>
    public bool Equals(WbsNodeStructureInfo obj, IEqualityComparer comp) => rowId == obj.rowId && parentRowId == obj.parentRowId && activitySegmentStart == obj.activitySegmentStart && activitySegmentLength == obj.activitySegmentLength;
    public bool Equals(object obj, IEqualityComparer comp) => obj is WbsNodeStructureInfo y && Equals(y, comp);
    public bool Equals(WbsNodeStructureInfo obj) => rowId == obj.rowId && parentRowId == obj.parentRowId && activitySegmentStart == obj.activitySegmentStart && activitySegmentLength == obj.activitySegmentLength;
    /// <summary>
    /// Returns false for null or any object that is not this struct type.
    /// </summary>
    public override bool Equals(object obj) => obj is WbsNodeStructureInfo y && Equals(y);
  }

  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed partial class GanttWbsActivityUnificationTree : IEquatable<GanttWbsActivityUnificationTree>, IStructuralEquatable
  {
    /// <summary>
    /// The seven properties are set once by the constructor and have no setters, so a tree is never
    /// reassigned after it is built.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public TypedIndexArray<ActivityOrWbsNode> rowDirectory { get; }
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public TypedIndexArray<int> wbsRowLookup { get; }
    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public TypedIndexArray<bool> fadeWhenExpandedInfo { get; }
    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public int[] flattenedNodeActivityBuffers { get; }
    [CompilationMapping(SourceConstructFlags.Field, 4)]
    public WbsNodeStructureInfo[] wbsNodeStructure { get; }
    [CompilationMapping(SourceConstructFlags.Field, 5)]
    public int[] flattenedActivityRowIds { get; }
    [CompilationMapping(SourceConstructFlags.Field, 6)]
    public TypedIndexArray<(int, int)> activityRowSegments { get; }

    /// <summary>
    /// Stores each argument as given. The int[] and WbsNodeStructureInfo[] arrays are kept by
    /// reference, so later writes by the caller show up in this tree and change its equality and
    /// hash.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
        | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
        | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
        | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(GanttWbsActivityUnificationTree))]
    public GanttWbsActivityUnificationTree(TypedIndexArray<ActivityOrWbsNode> rowDirectory, TypedIndexArray<int> wbsRowLookup, TypedIndexArray<bool> fadeWhenExpandedInfo, int[] flattenedNodeActivityBuffers, WbsNodeStructureInfo[] wbsNodeStructure, int[] flattenedActivityRowIds, TypedIndexArray<(int, int)> activityRowSegments) {
      this.rowDirectory = rowDirectory; this.wbsRowLookup = wbsRowLookup;
      this.fadeWhenExpandedInfo = fadeWhenExpandedInfo;
      this.flattenedNodeActivityBuffers = flattenedNodeActivityBuffers;
      this.wbsNodeStructure = wbsNodeStructure;
      this.flattenedActivityRowIds = flattenedActivityRowIds;
      this.activityRowSegments = activityRowSegments;
    }
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<GanttWbsActivityUnificationTree, string>, Unit, string, string, GanttWbsActivityUnificationTree>("%+A")).Invoke(this);
    /// <summary>
    /// Hashing is delegated to hashUnificationTree with the supplied comparer; this record does not
    /// combine the fields itself.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) => this is null ? 0 : hashUnificationTree(comp, this, null);
    /// <summary>
    /// Uses the generic equality comparer, so the parameterless hash follows the same path as the
    /// structural one.
    /// </summary>
    public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    /// <summary>
    /// Compares the seven fields in declaration order with the supplied comparer and stops at the
    /// first mismatch; arrays are compared by content, not by reference.
    /// </summary>
    public bool Equals(GanttWbsActivityUnificationTree obj, IEqualityComparer comp) => this is null ? obj is null : obj is not null && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, rowDirectory, obj.rowDirectory) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, wbsRowLookup, obj.wbsRowLookup) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, fadeWhenExpandedInfo, obj.fadeWhenExpandedInfo) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, flattenedNodeActivityBuffers, obj.flattenedNodeActivityBuffers) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, wbsNodeStructure, obj.wbsNodeStructure) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, flattenedActivityRowIds, obj.flattenedActivityRowIds) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activityRowSegments, obj.activityRowSegments);
    public bool Equals(object obj, IEqualityComparer comp) => obj is GanttWbsActivityUnificationTree y && Equals(y, comp);
    /// <summary>
    /// Same field-by-field order as the comparer overload, but uses the equivalence-relation form
    /// of generic equality instead of a passed-in comparer.
    /// </summary>
    public bool Equals(GanttWbsActivityUnificationTree obj) => this is null ? obj is null : obj is not null && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(rowDirectory, obj.rowDirectory) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(wbsRowLookup, obj.wbsRowLookup) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(fadeWhenExpandedInfo, obj.fadeWhenExpandedInfo) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(flattenedNodeActivityBuffers, obj.flattenedNodeActivityBuffers) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(wbsNodeStructure, obj.wbsNodeStructure) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(flattenedActivityRowIds, obj.flattenedActivityRowIds) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(activityRowSegments, obj.activityRowSegments);
    /// <summary>
    /// Returns false when obj is null or of another type, so it never throws on foreign input.
    /// </summary>
    public sealed override bool Equals(object obj) => obj is GanttWbsActivityUnificationTree y && Equals(y);
  }

  [Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto, Size = 1)]
  [Struct]
  [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
  [CompilationMapping(SourceConstructFlags.SumType)]
  public readonly partial struct ActivityColumnKind : IEquatable<ActivityColumnKind>, IStructuralEquatable, IComparable<ActivityColumnKind>, IComparable, IStructuralComparable
  {
    /// <summary>
    /// The case number that tells the column kinds apart; every case has no payload, so this int is
    /// all the state a value carries.
    /// </summary>
    internal readonly int _tag;
    /// <summary>
    /// Each case property builds a fresh value holding its tag, from 0 for Id up to 8 for
    /// TotalFinishFloat. Two values are therefore interchangeable whenever their tags match.
    /// </summary>
    public static ActivityColumnKind Id { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => new ActivityColumnKind(0); }
    /// <summary>
    /// Each IsX test only compares Tag with that case's number, so exactly one of them is true for
    /// any value built through these properties.
    /// </summary>
    public bool IsId => Tag == 0;
    public static ActivityColumnKind Name { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get => new ActivityColumnKind(1); }
    public bool IsName => Tag == 1;
    public static ActivityColumnKind RemDuration { [CompilationMapping(SourceConstructFlags.UnionCase, 2)] get => new ActivityColumnKind(2); }
    public bool IsRemDuration => Tag == 2;
    public static ActivityColumnKind RemEarlyStart { [CompilationMapping(SourceConstructFlags.UnionCase, 3)] get => new ActivityColumnKind(3); }
    public bool IsRemEarlyStart => Tag == 3;
    public static ActivityColumnKind RemEarlyFinish { [CompilationMapping(SourceConstructFlags.UnionCase, 4)] get => new ActivityColumnKind(4); }
    public bool IsRemEarlyFinish => Tag == 4;
    public static ActivityColumnKind RemLateStart { [CompilationMapping(SourceConstructFlags.UnionCase, 5)] get => new ActivityColumnKind(5); }
    public bool IsRemLateStart => Tag == 5;
    public static ActivityColumnKind RemLateFinish { [CompilationMapping(SourceConstructFlags.UnionCase, 6)] get => new ActivityColumnKind(6); }
    public bool IsRemLateFinish => Tag == 6;
    public static ActivityColumnKind TotalStartFloat { [CompilationMapping(SourceConstructFlags.UnionCase, 7)] get => new ActivityColumnKind(7); }
    public bool IsTotalStartFloat => Tag == 7;
    /// <summary>
    /// TotalFinishFloat is the last case, with tag 8, which places it after every other kind
    /// wherever the tag decides the order.
    /// </summary>
    public static ActivityColumnKind TotalFinishFloat { [CompilationMapping(SourceConstructFlags.UnionCase, 8)] get => new ActivityColumnKind(8); }
  }
}
