/*
 * Holds the Gantt view's state as an immutable F#-style record and adds activity filters to
 * StructureProcessor. GanttViewState is built once through its constructor, which stores each of
 * its 22 values in a readonly field exposed by a getter, so changing state means building a new
 * record, though the collections it holds can still change in place. Each StructureProcessor
 * filter walks the activities by index and writes one bool per activity into the shared
 * boolFilterBuffer. It then returns that buffer viewed as bytes. Every filter writes the same
 * buffer, so a span returned by one call is overwritten by the next and must be consumed before
 * another filter runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using Drarotro.Scheduling;
using UtilFs.Collections;
using Da.Shared;
using S = Da.Shared;

namespace Da {
public static partial class Gantt
{
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed partial class GanttViewState : IEquatable<GanttViewState>, IStructuralEquatable {
        /// <summary>
        /// Each record value follows this pattern: a readonly backing field hidden from the
        /// debugger, plus a getter-only property, so the debugger shows the property and the value
        /// cannot be reassigned after construction.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly bool _lockFilterSortGroup;
            /// <summary>
            /// The Field index on each property (0 through 21) gives its position in the record and
            /// matches the constructor's parameter order; F# reflection and printing use this
            /// position, so any reorder must keep indexes and constructor parameters in step.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public bool lockFilterSortGroup {
                [DebuggerNonUserCode]
                get => _lockFilterSortGroup;
            }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FilterGroupSortOptions _filterGroupSortOptions;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public FilterGroupSortOptions filterGroupSortOptions {
                [DebuggerNonUserCode]
                get => _filterGroupSortOptions;
            }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly StructureProcessor _structureProcessor;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public StructureProcessor structureProcessor {
                [DebuggerNonUserCode]
                get => _structureProcessor;
            }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly SelectedActivityDetailsManager _selectedActivityDetailsManager;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public SelectedActivityDetailsManager selectedActivityDetailsManager {
                [DebuggerNonUserCode]
                get => _selectedActivityDetailsManager;
            }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly RelationshipsTableManager _predsTableManager;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
            public RelationshipsTableManager predsTableManager {
                [DebuggerNonUserCode]
                get => _predsTableManager;
            }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly RelationshipsTableManager _succsTableManager;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
            public RelationshipsTableManager succsTableManager {
                [DebuggerNonUserCode]
                get => _succsTableManager;
            }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly SelectedWbsNodeDetailsManager _selectedWbsNodeDetailsManager;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
            public SelectedWbsNodeDetailsManager selectedWbsNodeDetailsManager {
                [DebuggerNonUserCode]
                get => _selectedWbsNodeDetailsManager;
            }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly ScheduleDetailsManager _scheduleDetailsManager;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
            public ScheduleDetailsManager scheduleDetailsManager {
                [DebuggerNonUserCode]
                get => _scheduleDetailsManager;
            }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly GanttWbsActivityUnificationTree _wbsActivityUnificationTree;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
            public GanttWbsActivityUnificationTree wbsActivityUnificationTree {
                [DebuggerNonUserCode]
                get => _wbsActivityUnificationTree;
            }
        /// <summary>
        /// Only the reference is readonly: pushing or popping lists changes the Stack seen by every
        /// holder of this record without a new record being built.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Stack<List<CriticalInterval>> _wbsDrivingPathBufferPool;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
            public Stack<List<CriticalInterval>> wbsDrivingPathBufferPool {
                [DebuggerNonUserCode]
                get => _wbsDrivingPathBufferPool;
            }
        /// <summary>
        /// As with the pool, the array reference is fixed but its slots and the lists in them can
        /// be replaced or changed in place.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly TypedIndexArray<List<CriticalInterval>> _wbsDrivingPathRenderBuffers;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 10)]
            public TypedIndexArray<List<CriticalInterval>> wbsDrivingPathRenderBuffers {
                [DebuggerNonUserCode]
                get => _wbsDrivingPathRenderBuffers;
            }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly bool _showHistoryAnnotations;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 11)]
            public bool showHistoryAnnotations {
                [DebuggerNonUserCode]
                get => _showHistoryAnnotations;
            }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly bool _showExceptionLines;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 12)]
            public bool showExceptionLines {
                [DebuggerNonUserCode]
                get => _showExceptionLines;
            }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Da.Views.CommandManagerCommand _expandAllCommand;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 13)]
            public Da.Views.CommandManagerCommand expandAllCommand {
                [DebuggerNonUserCode]
                get => _expandAllCommand;
            }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Da.Views.CommandManagerCommand _collapseAllCommand;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 14)]
            public Da.Views.CommandManagerCommand collapseAllCommand {
                [DebuggerNonUserCode]
                get => _collapseAllCommand;
            }
        /// <summary>
        /// A mutable List behind a readonly field; adding or removing ids changes the list for
        /// everyone holding this same record.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly List<int> _collapsedWbsRowIds;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 15)]
            public List<int> collapsedWbsRowIds {
                [DebuggerNonUserCode]
                get => _collapsedWbsRowIds;
            }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly ExportVM _exportVM;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 16)]
            public ExportVM exportVM {
                [DebuggerNonUserCode]
                get => _exportVM;
            }
        /// <summary>
        /// ValueNone means no row is selected; FSharpValueOption is a struct, so holding or
        /// replacing it allocates nothing.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpValueOption<int> _selectedRow;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 17)]
            public FSharpValueOption<int> selectedRow {
                [DebuggerNonUserCode]
                get => _selectedRow;
            }
        /// <summary>
        /// The constructor does not tie selectedRow, selectedActivity and selectedWbsNode together,
        /// so any mix of set values and ValueNone can be stored.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpValueOption<int> _selectedActivity;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 18)]
            public FSharpValueOption<int> selectedActivity {
                [DebuggerNonUserCode]
                get => _selectedActivity;
            }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly S.SelectedActivityDetailsSubView _selectedActivitySubView;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 19)]
            public S.SelectedActivityDetailsSubView selectedActivitySubView {
                [DebuggerNonUserCode]
                get => _selectedActivitySubView;
            }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpValueOption<int> _selectedWbsNode;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 20)]
            public FSharpValueOption<int> selectedWbsNode {
                [DebuggerNonUserCode]
                get => _selectedWbsNode;
            }
        /// <summary>
        /// The array's elements can be replaced in place even though the field itself cannot be
        /// reassigned.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly LaneShadingProfile[] _laneShadingProfiles;
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 21)]
            public LaneShadingProfile[] laneShadingProfiles {
                [DebuggerNonUserCode]
                get => _laneShadingProfiles;
            }
        /// <summary>
        /// Stores every argument unchanged with no null or range checks, so a null manager or list
        /// only surfaces when it is later used. DynamicDependency keeps this type's fields and
        /// properties from being removed by trimming, which reflection-based printing such as the
        /// %+A in ToString needs.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(GanttViewState))]
        public GanttViewState(bool lockFilterSortGroup, FilterGroupSortOptions filterGroupSortOptions, StructureProcessor structureProcessor, SelectedActivityDetailsManager selectedActivityDetailsManager, RelationshipsTableManager predsTableManager, RelationshipsTableManager succsTableManager, SelectedWbsNodeDetailsManager selectedWbsNodeDetailsManager, ScheduleDetailsManager scheduleDetailsManager, GanttWbsActivityUnificationTree wbsActivityUnificationTree, Stack<List<CriticalInterval>> wbsDrivingPathBufferPool, TypedIndexArray<List<CriticalInterval>> wbsDrivingPathRenderBuffers, bool showHistoryAnnotations, bool showExceptionLines, Da.Views.CommandManagerCommand expandAllCommand, Da.Views.CommandManagerCommand collapseAllCommand, List<int> collapsedWbsRowIds, ExportVM exportVM, FSharpValueOption<int> selectedRow, FSharpValueOption<int> selectedActivity, S.SelectedActivityDetailsSubView selectedActivitySubView, FSharpValueOption<int> selectedWbsNode, LaneShadingProfile[] laneShadingProfiles) {
            this._lockFilterSortGroup = lockFilterSortGroup;
            this._filterGroupSortOptions = filterGroupSortOptions;
            this._structureProcessor = structureProcessor;
            this._selectedActivityDetailsManager = selectedActivityDetailsManager;
            this._predsTableManager = predsTableManager;
            this._succsTableManager = succsTableManager;
            this._selectedWbsNodeDetailsManager = selectedWbsNodeDetailsManager;
            this._scheduleDetailsManager = scheduleDetailsManager;
            this._wbsActivityUnificationTree = wbsActivityUnificationTree;
            this._wbsDrivingPathBufferPool = wbsDrivingPathBufferPool;
            this._wbsDrivingPathRenderBuffers = wbsDrivingPathRenderBuffers;
            this._showHistoryAnnotations = showHistoryAnnotations;
            this._showExceptionLines = showExceptionLines;
            this._expandAllCommand = expandAllCommand;
            this._collapseAllCommand = collapseAllCommand;
            this._collapsedWbsRowIds = collapsedWbsRowIds;
            this._exportVM = exportVM;
            this._selectedRow = selectedRow;
            this._selectedActivity = selectedActivity;
            this._selectedActivitySubView = selectedActivitySubView;
            this._selectedWbsNode = selectedWbsNode;
            this._laneShadingProfiles = laneShadingProfiles;
        }
        /// <summary>
        /// Formats the record with F#'s %+A structured printing, which walks the fields by
        /// reflection, so the nested managers and collections all appear in the output and can make
        /// it long.
        /// </summary>
        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<GanttViewState,string>>(new PrintfFormat<FSharpFunc<GanttViewState,string>, Unit, string, string, GanttViewState>("%+A")).Invoke(this);
    }
    public partial class StructureProcessor : IDisposable
    {
        /// <summary>
        /// Marks activities whose total float is zero or negative and whose
        /// exists_activityConstraint has bit 31 set. CompilationArgumentCounts tells F# callers
        /// there are two curried groups of one argument each. Slot i of the result is 1 when
        /// activity i matches and 0 otherwise, since each bool is read back as one byte.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[2]
    {
      1,
      1
    })]
        internal ReadOnlySpan<byte> filterCritical<T>(ScheduleInputs<T> scheduleInputs, BackwardPassOutput backwardPass)
        {
            // The float arrays and activities must each hold at least boolFilterBuffer.Length
            // entries, because the loop length comes from the buffer and not from them.
            TypedIndexArray<int> actStartTotalFloats = backwardPass.actStartTotalFloats;
            TypedIndexArray<int> actFinishTotalFloats = backwardPass.actFinishTotalFloats;
            TypedIndexArray<ActivityInputs> activities = scheduleInputs.activities;
            // Every slot is rewritten on each call, so no mark from an earlier filter survives; an
            // empty buffer yields an empty span.
            for (int index = 0; index < this.boolFilterBuffer.Length; ++index)
            {
                // Multiplying by one keeps activityIndex equal to index, so buffer slot i always
                // pairs with entry i of every input array.
                int activityIndex = index * 1;
                int startFloat = actStartTotalFloats.rawArrayUnsafe[activityIndex];
                int finishFloat = actFinishTotalFloats.rawArrayUnsafe[activityIndex];
                // Total float is the smaller of start and finish float; for start 3 and finish -1
                // it is -1, which counts as critical here.
                int totalFloat = startFloat >= finishFloat ? finishFloat : startFloat;
                // The int.MinValue mask leaves only bit 31, so the test holds exactly when
                // exists_activityConstraint is negative; without that bit, an activity is never
                // marked, whatever its float.
                this.boolFilterBuffer[index] = totalFloat <= 0 && ((activities.rawArrayUnsafe[activityIndex].exists_activityConstraint & int.MinValue) != 0);
            }
            // The span aliases boolFilterBuffer rather than copying it, so it is valid only until
            // the next filter call rewrites the buffer.
            return MemoryMarshal.Cast<bool, byte>((ReadOnlySpan<bool>) this.boolFilterBuffer.AsSpan<bool>());
        }
        /// <summary>
        /// Marks activities whose total float is above zero and at most maxNearCriticalFloat, under
        /// the same bit-31 test. With maxNearCriticalFloat 5, floats 1 through 5 match while 0 and
        /// 6 do not; a limit of zero or below leaves every slot false.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[3]
    {
      1,
      1,
      1
    })]
        internal ReadOnlySpan<byte> filterNearCritical<T>(
          ScheduleInputs<T> scheduleInputs,
          int maxNearCriticalFloat,
          BackwardPassOutput backwardPass)
        {
            TypedIndexArray<int> actStartTotalFloats = backwardPass.actStartTotalFloats;
            TypedIndexArray<int> actFinishTotalFloats = backwardPass.actFinishTotalFloats;
            TypedIndexArray<ActivityInputs> activities = scheduleInputs.activities;
            for (int index = 0; index < this.boolFilterBuffer.Length; ++index)
            {
                int activityIndex = index * 1;
                int startFloat = actStartTotalFloats.rawArrayUnsafe[activityIndex];
                int finishFloat = actFinishTotalFloats.rawArrayUnsafe[activityIndex];
                int totalFloat = startFloat >= finishFloat ? finishFloat : startFloat;
                // The strict lower bound keeps zero-float activities out, so with a nonnegative
                // limit this filter never marks an activity that filterCritical marks.
                this.boolFilterBuffer[index] = 0 < totalFloat && totalFloat <= maxNearCriticalFloat && ((activities.rawArrayUnsafe[activityIndex].exists_activityConstraint & int.MinValue) != 0);
            }
            return MemoryMarshal.Cast<bool, byte>((ReadOnlySpan<bool>) this.boolFilterBuffer.AsSpan<bool>());
        }
        /// <summary>
        /// Marks activities whose total float exceeds maxNearCriticalFloat, again only when bit 31
        /// is set. With a nonnegative limit, the critical, near-critical and non-critical filters
        /// split the activities carrying that bit into three disjoint groups; with limit 5, float 6
        /// lands here.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[3]
    {
      1,
      1,
      1
    })]
        internal ReadOnlySpan<byte> filterNonCritical<T>(
          ScheduleInputs<T> scheduleInputs,
          int maxNearCriticalFloat,
          BackwardPassOutput backwardPass)
        {
            TypedIndexArray<int> actStartTotalFloats = backwardPass.actStartTotalFloats;
            TypedIndexArray<int> actFinishTotalFloats = backwardPass.actFinishTotalFloats;
            TypedIndexArray<ActivityInputs> activities = scheduleInputs.activities;
            for (int index = 0; index < this.boolFilterBuffer.Length; ++index)
            {
                int activityIndex = index * 1;
                int startFloat = actStartTotalFloats.rawArrayUnsafe[activityIndex];
                int finishFloat = actFinishTotalFloats.rawArrayUnsafe[activityIndex];
                int totalFloat = startFloat >= finishFloat ? finishFloat : startFloat;
                // With a negative limit, zero and some negative floats also pass here; for limit
                // -2, float -1 is marked by both this filter and filterCritical.
                this.boolFilterBuffer[index] = totalFloat > maxNearCriticalFloat && ((activities.rawArrayUnsafe[activityIndex].exists_activityConstraint & int.MinValue) != 0);
            }
            return MemoryMarshal.Cast<bool, byte>((ReadOnlySpan<bool>) this.boolFilterBuffer.AsSpan<bool>());
        }
        /// <summary>
        /// Marks activities with no actual start, under the bit-31 test; an actualStartR of
        /// int.MaxValue stands for no recorded start.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[2]
    {
      1,
      1
    })]
        internal ReadOnlySpan<byte> filterUnstarted<T>(
          ScheduleInputs<T> scheduleInputs,
          ForwardPassOutput forwardPass)
        {
            TypedIndexArray<ActivityInputs> activities = scheduleInputs.activities;
            for (int index = 0; index < this.boolFilterBuffer.Length; ++index)
            {
                int activityIndex = index * 1;
                ActivityInputs activityInputs = activities.rawArrayUnsafe[activityIndex];
                bool flag;
                // Only a start at int.MaxValue counts as not started, so any actualStartR up to
                // int.MaxValue - 1 counts as a real start.
                if (activityInputs.actualStartR >= int.MaxValue)
                    flag = (activityInputs.exists_activityConstraint & int.MinValue) != 0;
                else
                    flag = false;
                this.boolFilterBuffer[index] = flag;
            }
            return MemoryMarshal.Cast<bool, byte>((ReadOnlySpan<bool>) this.boolFilterBuffer.AsSpan<bool>());
        }
        /// <summary>
        /// Marks activities that have an actual start but no actual finish, both judged against the
        /// int.MaxValue value, under the bit-31 test.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[2]
    {
      1,
      1
    })]
        internal ReadOnlySpan<byte> filterInProgress<T>(
          ScheduleInputs<T> scheduleInputs,
          ForwardPassOutput forwardPass)
        {
            TypedIndexArray<ActivityInputs> activities = scheduleInputs.activities;
            for (int index = 0; index < this.boolFilterBuffer.Length; ++index)
            {
                int activityIndex = index * 1;
                ActivityInputs activityInputs = activities.rawArrayUnsafe[activityIndex];
                bool flag;
                // Both conditions must hold: with actualStartR 10 and actualFinishR int.MaxValue
                // the activity is in progress, while any finish below int.MaxValue moves it to
                // filterComplete instead.
                if (activityInputs.actualStartR < int.MaxValue && activityInputs.actualFinishR >= int.MaxValue)
                    flag = (activityInputs.exists_activityConstraint & int.MinValue) != 0;
                else
                    flag = false;
                this.boolFilterBuffer[index] = flag;
            }
            return MemoryMarshal.Cast<bool, byte>((ReadOnlySpan<bool>) this.boolFilterBuffer.AsSpan<bool>());
        }
        /// <summary>
        /// Marks activities whose actualFinishR is below int.MaxValue, under the bit-31 test. The
        /// start is not checked, so an activity with a recorded finish and no recorded start is
        /// still marked here.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[2]
    {
      1,
      1
    })]
        internal ReadOnlySpan<byte> filterComplete<T>(
          ScheduleInputs<T> scheduleInputs,
          ForwardPassOutput forwardPass)
        {
            TypedIndexArray<ActivityInputs> activities = scheduleInputs.activities;
            for (int index = 0; index < this.boolFilterBuffer.Length; ++index)
            {
                int activityIndex = index * 1;
                ActivityInputs activityInputs = activities.rawArrayUnsafe[activityIndex];
                bool flag;
                // The unstarted, in-progress and complete filters mark disjoint activities only
                // when every recorded finish comes with a recorded start; otherwise one activity
                // can be marked by both filterUnstarted and filterComplete.
                if (activityInputs.actualFinishR < int.MaxValue)
                    flag = (activityInputs.exists_activityConstraint & int.MinValue) != 0;
                else
                    flag = false;
                this.boolFilterBuffer[index] = flag;
            }
            return MemoryMarshal.Cast<bool, byte>((ReadOnlySpan<bool>) this.boolFilterBuffer.AsSpan<bool>());
        }
    }
}
}
