/*
 * Models Gantt chart rows and relationship-table columns as closed sets of cases with value
 * equality and ordering. A row is either an activity row holding an int and an optional int, or a
 * WBS row holding one int. GanttDataRepository.GetRowData builds a row from a row id, and reads
 * the unification tree's row directory only when isUsingWbs is set. RelationshipsTableColumn has
 * three cases ordered by Tag; its comparison, hashing and equality first match the cases, then
 * defer to the payload's own structural methods. WbsNodeNameFunc is a shared function object that
 * maps a unified WBS node to its short code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using static Da.Arrows.Core;
using Da.Shared;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

namespace Da
{
  public static partial class Gantt
  {
    public abstract partial class GanttRowData : IEquatable<GanttRowData>, IStructuralEquatable, IComparable<GanttRowData>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Two rows are equal only when they are the same case with equal payloads. A null row equals
      /// only another null.
      /// </summary>
      public bool Equals(GanttRowData obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            // This single type test settles the case match because there are just two cases: if
            // both sides agree on being WbsRow, they are the same case.
            if ((this is WbsRow) == (obj is WbsRow))
            {
              // At this point both sides are the same case, so casting obj to the matching type
              // cannot fail.
              if (this is ActivityRow activityRow)
              {
                ActivityRow other = (ActivityRow)obj;
                if (activityRow.item1 == other.item1)
                  return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpValueOption<int>>(activityRow.item2, other.item2);
                return false;
              }
              // Reaching here means neither side is an ActivityRow, so both must be WbsRow.
              WbsRow wbsRow = (WbsRow)this;
              WbsRow otherWbsRow = (WbsRow)obj;
              return wbsRow.item == otherWbsRow.item;
            }
            return false;
          }
          else
            return false;
        }
        else
          return obj == null;
      }

      /// <summary>
      /// The as-cast turns any non-row object, or null, into false before the typed Equals runs.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        GanttRowData b = obj as GanttRowData;
        return (object) b != null && Equals(b);
      }

      /// <summary>
      /// This is the activity case, created with an int and an optional int. GetRowData fills item2
      /// with the WBS node only when the repository is using WBS; otherwise item2 is ValueNone.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof(ActivityRowDebugView))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class ActivityRow : GanttRowData
      {
        /// <summary>
        /// Hidden from the debugger's field list; ActivityRowDebugView shows the same value as
        /// Item1 instead.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int item1;

        /// <summary>
        /// ValueNone when the row comes from a repository that is not using WBS.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpValueOption<int> item2;

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(GanttRowData))]
        [DebuggerNonUserCode]
        internal ActivityRow(int item1, FSharpValueOption<int> item2)
        {
          this.item1 = item1;
          this.item2 = item2;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        [DebuggerNonUserCode]
        public int Item1 => item1;

        [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
        [DebuggerNonUserCode]
        public FSharpValueOption<int> Item2 => item2;
      }
      /// <summary>
      /// This is the WBS case; its single int is the node taken from the row directory entry.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof(WbsRowDebugView))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class WbsRow : GanttRowData
      {
        /// <summary>
        /// Hidden from the debugger's field list; WbsRowDebugView shows it as Item.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int item;

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(GanttRowData))]
        [DebuggerNonUserCode]
        internal WbsRow(int item)
        {
          this.item = item;
        }

        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        public int Item => item;
      }
      /// <summary>
      /// The debugger displays this proxy in place of an ActivityRow, reading the row's internal
      /// fields through the wrapped _obj.
      /// </summary>
      [SpecialName]
      internal class ActivityRowDebugView
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ActivityRow _obj;

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(GanttRowData))]
        [DebuggerNonUserCode]
        public ActivityRowDebugView(ActivityRow obj) => _obj = obj;

        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        [DebuggerNonUserCode]
        public int Item1 => _obj.item1;

        [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
        [DebuggerNonUserCode]
        public FSharpValueOption<int> Item2 => _obj.item2;
      }
      /// <summary>
      /// Debugger proxy for WbsRow that shows its single value through _obj.
      /// </summary>
      [SpecialName]
      internal class WbsRowDebugView
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal WbsRow _obj;

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(GanttRowData))]
        [DebuggerNonUserCode]
        public WbsRowDebugView(WbsRow obj) => _obj = obj;

        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        public int Item => _obj.item;
      }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class GanttDataRepository : IGanttDataRepository
    {
      /// <summary>
      /// Only GetRowData reads this field here, and only while isUsingWbs is true; its row
      /// directory maps each row id to an activity-or-node entry.
      /// </summary>
      internal GanttWbsActivityUnificationTree wbsUnificationTree;
      internal TypedIndexArray<List<CriticalInterval>> wbsDrivingPathRenderBuffers;
      internal ScheduleCaching.ScheduleInputsOutputsCache inputsOutputsCache;
      internal int emptyLaneShadingProgfileIdx;
      internal List<bool> boolBuffer;
      internal List<RowGeometry> geomBuffer;
      internal List<RowBasicGeometry> geomBasicBuffer;
      internal List<TableCell> tableCellBuffer;
      internal List<CriticalInterval> emptyCriticalIntervals;
      internal Stack<RowGeometry> geomPool;
      internal FSharpDelegateEvent<Action<IReadOnlyList<TableCell>>> evt;
      internal FSharpValueOption<PartitionedDataset> partitionedDataset;
      internal FSharpValueOption<Simulation.SimulationPtr> simEventPtr;
      /// <summary>
      /// Selects how GetRowData reads a row id: as an index into the WBS row directory when true,
      /// or as the activity number itself when false.
      /// </summary>
      internal bool isUsingWbs;

      /// <summary>
      /// A new row object is allocated on every call; nothing is cached.
      /// </summary>
      public GanttRowData GetRowData(int rowId)
      {
        if (isUsingWbs)
        {
          // rowId indexes the directory's raw array directly, so it must be a valid row index of
          // the current tree.
          ActivityOrWbsNode activityOrWbsNode = wbsUnificationTree.rowDirectory.rawArrayUnsafe[rowId];
          // An actId of int.MinValue marks a WBS node row. Any other value makes an activity row
          // that also records its WBS node. For example, the entry actId 7, wbsNode 3 gives
          // ActivityRow(7, ValueSome 3), and the entry actId int.MinValue, wbsNode 3 gives
          // WbsRow(3).
          return activityOrWbsNode.actId == int.MinValue
            ? GanttRowData.NewWbsRow(activityOrWbsNode.wbsNode)
            : GanttRowData.NewActivityRow(activityOrWbsNode.actId, FSharpValueOption<int>.NewValueSome(activityOrWbsNode.wbsNode));
        }
        // Without WBS, row ids and activity numbers coincide. For example, rowId 5 gives
        // ActivityRow(5, ValueNone).
        return GanttRowData.NewActivityRow(rowId * 1, FSharpValueOption<int>.ValueNone);
      }
    }

    /// <summary>
    /// This function object holds no state, so the single Instance can be shared by every caller.
    /// </summary>
    [Serializable]
    internal sealed class WbsNodeNameFunc : FSharpFunc<Types.UnifiedWbsNode, string>
    {
      [DebuggerNonUserCode]
      internal WbsNodeNameFunc()
      {
      }

      /// <summary>
      /// Returns the node's shortCode field unchanged, including null or empty values.
      /// </summary>
      public override string Invoke(Types.UnifiedWbsNode n) => n.shortCode;

      internal static readonly WbsNodeNameFunc Instance = new WbsNodeNameFunc();
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract partial class RelationshipsTableColumn : IEquatable<RelationshipsTableColumn>, IStructuralEquatable, IComparable<RelationshipsTableColumn>, IComparable, IStructuralComparable
    {
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(RelationshipsTableColumn))]
      [DebuggerNonUserCode]
      internal RelationshipsTableColumn()
      {
      }

      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      [DebuggerNonUserCode]
      public static RelationshipsTableColumn NewRelationship(RelationshipColumnKind item) => new Relationship(item);

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsRelationship => this is Relationship;

      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      [DebuggerNonUserCode]
      public static RelationshipsTableColumn NewPredecessorActivity(ActivityColumnKind item) => new PredecessorActivity(item);

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsPredecessorActivity => this is PredecessorActivity;

      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      [DebuggerNonUserCode]
      public static RelationshipsTableColumn NewSuccessorActivity(ActivityColumnKind item) => new SuccessorActivity(item);

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsSuccessorActivity => this is SuccessorActivity;

      /// <summary>
      /// The Tag is worked out from the runtime type: Relationship is 0, PredecessorActivity is 1
      /// and SuccessorActivity is 2. CompareTo and hashing depend on these numbers.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public int Tag => this is SuccessorActivity ? 2 : this is PredecessorActivity ? 1 : 0;

      /// <summary>
      /// The debugger display uses F# structured formatting with a depth limit, while ToString uses
      /// the same structured format without that limit.
      /// </summary>
      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RelationshipsTableColumn, string>>(new PrintfFormat<FSharpFunc<RelationshipsTableColumn, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);

      public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RelationshipsTableColumn, string>>(new PrintfFormat<FSharpFunc<RelationshipsTableColumn, string>, Unit, string, string, RelationshipsTableColumn>("%+A")).Invoke(this);

      /// <summary>
      /// Null sorts before any value. Different cases sort by Tag, and the same case sorts by its
      /// payload using the F# generic comparer.
      /// </summary>
      public int CompareTo(RelationshipsTableColumn obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int thisTag = Tag;
            int objTag = obj.Tag;
            // Equal tags mean both sides are the same case, so the casts in the switch below
            // cannot fail.
            if (thisTag == objTag)
            {
              switch (this)
              {
                case PredecessorActivity predecessor:
                  return predecessor.item.CompareTo(((PredecessorActivity) obj).item, LanguagePrimitives.GenericComparer);
                case SuccessorActivity successor:
                  return successor.item.CompareTo(((SuccessorActivity) obj).item, LanguagePrimitives.GenericComparer);
                default:
                  return ((Relationship) this).item.CompareTo(((Relationship) obj).item, LanguagePrimitives.GenericComparer);
              }
            }
            // For example, Relationship against SuccessorActivity gives 0 - 2 = -2, so
            // Relationship columns come first.
            return thisTag - objTag;
          }
          return 1;
        }
        // Two nulls compare as 0; a null on the left alone gives -1.
        return obj != null ? -1 : 0;
      }

      /// <summary>
      /// A direct cast is used here, so passing an object of another type throws
      /// InvalidCastException instead of returning a result.
      /// </summary>
      public int CompareTo(object obj) => CompareTo((RelationshipsTableColumn) obj);

      public int CompareTo(object obj, IComparer comp)
      {
        // Works like the typed CompareTo, but the caller's comparer is passed down to the payload
        // comparison.
        RelationshipsTableColumn y = (RelationshipsTableColumn) obj;
        if (this != null)
        {
          if (y != null)
          {
            int thisTag = Tag;
            int yTag = y.Tag;
            if (thisTag == yTag)
            {
              switch (this)
              {
                case PredecessorActivity predecessor:
                  return predecessor.item.CompareTo(((PredecessorActivity) y).item, comp);
                case SuccessorActivity successor:
                  return successor.item.CompareTo(((SuccessorActivity) y).item, comp);
                default:
                  return ((Relationship) this).item.CompareTo(((Relationship) y).item, comp);
              }
            }
            return thisTag - yTag;
          }
          return 1;
        }
        return y != null ? -1 : 0;
      }

      /// <summary>
      /// The hash mixes a fixed constant, the payload hash and a value derived from the tag. For
      /// tag 1 the tag term is (1 &lt;&lt; 6) + (1 &gt;&gt; 2) = 64, for tag 2 it is 128, and for
      /// tag 0 it is 0, so the same payload in different cases usually hashes differently.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
          return 0;
        int hashCode;
        switch (this)
        {
          case PredecessorActivity _:
            hashCode = 1;
            return -1640531527 + ((PredecessorActivity) this).item.GetHashCode(comp) + ((hashCode << 6) + (hashCode >> 2));
          case SuccessorActivity _:
            hashCode = 2;
            return -1640531527 + ((SuccessorActivity) this).item.GetHashCode(comp) + ((hashCode << 6) + (hashCode >> 2));
          default:
            hashCode = 0;
            return -1640531527 + ((Relationship) this).item.GetHashCode(comp) + ((hashCode << 6) + (hashCode >> 2));
        }
      }

      /// <summary>
      /// This uses F# generic equality, so the hash stays consistent with Equals(object,
      /// IEqualityComparer) when that method is given the same comparer.
      /// </summary>
      public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

      /// <summary>
      /// Cases must match by Tag before the payloads are compared with the supplied comparer. A
      /// null equals only another null.
      /// </summary>
      public bool Equals(RelationshipsTableColumn obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (Tag == obj.Tag)
            {
              switch (this)
              {
                case PredecessorActivity _:
                  return ((PredecessorActivity) this).item.Equals(((PredecessorActivity) obj).item, comp);
                case SuccessorActivity _:
                  return ((SuccessorActivity) this).item.Equals(((SuccessorActivity) obj).item, comp);
                default:
                  return ((Relationship) this).item.Equals(((Relationship) obj).item, comp);
              }
            }
            else
              return false;
          }
          else
            return false;
        }
        else
          return obj == null;
      }

      /// <summary>
      /// Unlike CompareTo(object), this method uses an as-cast, so an object of another type, or
      /// null, gives false instead of throwing.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        RelationshipsTableColumn other = obj as RelationshipsTableColumn;
        return other != null && Equals(other, comp);
      }
    }
  }
}
