namespace Da;

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Framework.Core;
using static Da.Gantt;
using Microsoft.FSharp.Core;

public static partial class Program
{
    internal sealed partial class HasCustomGroupOrSortGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
    {
        public override bool Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.filterGroupSortOptions.HasCustomGroupOrSort;
        }

        internal static readonly global::Da.Program.HasCustomGroupOrSortGetter Instance = new global::Da.Program.HasCustomGroupOrSortGetter();
    }

    [global::System.Serializable]
    internal sealed class ExceptionLinesEnabledGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ExceptionLinesEnabledGetter()
        {
        }

        public override bool Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            if (!gantt.ganttViewState.exportVM.IsExporting)
            {
                return true;
            }

            return !gantt.ganttViewState.showExceptionLines;
        }

        internal static readonly global::Da.Program.ExceptionLinesEnabledGetter Instance = new global::Da.Program.ExceptionLinesEnabledGetter();
    }

    [global::System.Serializable]
    internal sealed class ExportVMGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Gantt.ExportVM>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ExportVMGetter()
        {
        }

        public override Gantt.ExportVM Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.exportVM;
        }

        internal static readonly global::Da.Program.ExportVMGetter Instance = new global::Da.Program.ExportVMGetter();
    }

    [global::System.Serializable]
    internal sealed class LaunchGanttExportCommand : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal LaunchGanttExportCommand()
        {
        }

        public override global::Da.Program.Msg Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return Program.Msg.LaunchGanttExport;
        }

        internal static readonly global::Da.Program.LaunchGanttExportCommand Instance = new global::Da.Program.LaunchGanttExportCommand();
    }

    [global::System.Serializable]
    internal sealed class LaunchHalfStepSnapshotExportCommand : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal LaunchHalfStepSnapshotExportCommand()
        {
        }

        public override global::Da.Program.Msg Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            gantt.ganttViewState.exportVM.ExportMode = Gantt.ExportMode.PerPeriodSnapshots;
            gantt.ganttViewState.exportVM.ExportStartOfPeriod = false;
            gantt.ganttViewState.exportVM.ExportHalfStep = true;
            return Program.Msg.LaunchGanttExport;
        }

        internal static readonly global::Da.Program.LaunchHalfStepSnapshotExportCommand Instance = new global::Da.Program.LaunchHalfStepSnapshotExportCommand();
    }

    [global::System.Serializable]
    internal sealed class LaunchStartOfPeriodSnapshotExportCommand : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal LaunchStartOfPeriodSnapshotExportCommand()
        {
        }

        public override global::Da.Program.Msg Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            gantt.ganttViewState.exportVM.ExportMode = Gantt.ExportMode.PerPeriodSnapshots;
            gantt.ganttViewState.exportVM.ExportStartOfPeriod = true;
            gantt.ganttViewState.exportVM.ExportHalfStep = false;
            return Program.Msg.LaunchGanttExport;
        }

        internal static readonly global::Da.Program.LaunchStartOfPeriodSnapshotExportCommand Instance = new global::Da.Program.LaunchStartOfPeriodSnapshotExportCommand();
    }

    [global::System.Serializable]
    internal sealed class ExportGanttCommand : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ExportGanttCommand()
        {
        }

        public override global::Da.Program.Msg Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return Program.Msg.ExportGantt;
        }

        internal static readonly global::Da.Program.ExportGanttCommand Instance = new global::Da.Program.ExportGanttCommand();
    }

    [global::System.Serializable]
    internal sealed class CancelGanttExportCommand : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal CancelGanttExportCommand()
        {
        }

        public override global::Da.Program.Msg Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return Program.Msg.CancelGanttExport;
        }

        internal static readonly global::Da.Program.CancelGanttExportCommand Instance = new global::Da.Program.CancelGanttExportCommand();
    }

    [global::System.Serializable]
    internal sealed class CloseGanttExportCommand : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal CloseGanttExportCommand()
        {
        }

        public override global::Da.Program.Msg Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return Program.Msg.CloseGanttExport;
        }

        internal static readonly global::Da.Program.CloseGanttExportCommand Instance = new global::Da.Program.CloseGanttExportCommand();
    }

    [global::System.Serializable]
    internal sealed class ExportUndoCommandGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Views.CommandManagerCommand>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ExportUndoCommandGetter()
        {
        }

        public override global::Da.Views.CommandManagerCommand Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.collapseAllCommand;
        }

        internal static readonly global::Da.Program.ExportUndoCommandGetter Instance = new global::Da.Program.ExportUndoCommandGetter();
    }

    [global::System.Serializable]
    internal sealed class ExportRedoCommandGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Views.CommandManagerCommand>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ExportRedoCommandGetter()
        {
        }

        public override global::Da.Views.CommandManagerCommand Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.expandAllCommand;
        }

        internal static readonly global::Da.Program.ExportRedoCommandGetter Instance = new global::Da.Program.ExportRedoCommandGetter();
    }

    [global::System.Serializable]
    internal sealed class DrivingPathFilterGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal DrivingPathFilterGetter()
        {
        }

        public override bool Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.filterGroupSortOptions.activeFilters.inner.Contains(Gantt.BuiltInActivityFilter.DrivingPath);
        }

        internal static readonly global::Da.Program.DrivingPathFilterGetter Instance = new global::Da.Program.DrivingPathFilterGetter();
    }

    [global::System.Serializable]
    internal sealed class DrivingPathFilterSetter : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<bool, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal DrivingPathFilterSetter()
        {
        }

        public override global::Da.Program.Msg Invoke(bool isActive, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _)
        {
            return Program.Msg.NewSetGanttFilterIsActive(Gantt.BuiltInActivityFilter.DrivingPath, isActive);
        }

        internal static readonly global::Da.Program.DrivingPathFilterSetter Instance = new global::Da.Program.DrivingPathFilterSetter();
    }

    [global::System.Serializable]
    internal sealed class DrivingPathFromPeriodFilterGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal DrivingPathFromPeriodFilterGetter()
        {
        }

        public override bool Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.filterGroupSortOptions.activeFilters.inner.Contains(Gantt.BuiltInActivityFilter.DrivingPathFromPeriod);
        }

        internal static readonly global::Da.Program.DrivingPathFromPeriodFilterGetter Instance = new global::Da.Program.DrivingPathFromPeriodFilterGetter();
    }

    [global::System.Serializable]
    internal sealed class DrivingPathFromPeriodFilterSetter : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<bool, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal DrivingPathFromPeriodFilterSetter()
        {
        }

        public override global::Da.Program.Msg Invoke(bool isActive, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _)
        {
            return Program.Msg.NewSetGanttFilterIsActive(Gantt.BuiltInActivityFilter.DrivingPathFromPeriod, isActive);
        }

        internal static readonly global::Da.Program.DrivingPathFromPeriodFilterSetter Instance = new global::Da.Program.DrivingPathFromPeriodFilterSetter();
    }

    [global::System.Serializable]
    internal sealed class DrivingPathFromAllPeriodsFilterGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal DrivingPathFromAllPeriodsFilterGetter()
        {
        }

        public override bool Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.filterGroupSortOptions.activeFilters.inner.Contains(Gantt.BuiltInActivityFilter.DrivingPathFromAllPeriods);
        }

        internal static readonly global::Da.Program.DrivingPathFromAllPeriodsFilterGetter Instance = new global::Da.Program.DrivingPathFromAllPeriodsFilterGetter();
    }

    [global::System.Serializable]
    internal sealed class DrivingPathFromAllPeriodsFilterSetter : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<bool, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal DrivingPathFromAllPeriodsFilterSetter()
        {
        }

        public override global::Da.Program.Msg Invoke(bool isActive, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _)
        {
            return Program.Msg.NewSetGanttFilterIsActive(Gantt.BuiltInActivityFilter.DrivingPathFromAllPeriods, isActive);
        }

        internal static readonly global::Da.Program.DrivingPathFromAllPeriodsFilterSetter Instance = new global::Da.Program.DrivingPathFromAllPeriodsFilterSetter();
    }

    [global::System.Serializable]
    internal sealed class CriticalFilterGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal CriticalFilterGetter()
        {
        }

        public override bool Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.filterGroupSortOptions.activeFilters.inner.Contains(Gantt.BuiltInActivityFilter.Critical);
        }

        internal static readonly global::Da.Program.CriticalFilterGetter Instance = new global::Da.Program.CriticalFilterGetter();
    }

    [global::System.Serializable]
    internal sealed class CriticalFilterSetter : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<bool, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal CriticalFilterSetter()
        {
        }

        public override global::Da.Program.Msg Invoke(bool isActive, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _)
        {
            return Program.Msg.NewSetGanttFilterIsActive(Gantt.BuiltInActivityFilter.Critical, isActive);
        }

        internal static readonly global::Da.Program.CriticalFilterSetter Instance = new global::Da.Program.CriticalFilterSetter();
    }

    [global::System.Serializable]
    internal sealed class NearCriticalFilterGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal NearCriticalFilterGetter()
        {
        }

        public override bool Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.filterGroupSortOptions.activeFilters.inner.Contains(Gantt.BuiltInActivityFilter.NearCritical);
        }

        internal static readonly global::Da.Program.NearCriticalFilterGetter Instance = new global::Da.Program.NearCriticalFilterGetter();
    }

    [global::System.Serializable]
    internal sealed class NearCriticalFilterSetter : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<bool, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal NearCriticalFilterSetter()
        {
        }

        public override global::Da.Program.Msg Invoke(bool isActive, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _)
        {
            return Program.Msg.NewSetGanttFilterIsActive(Gantt.BuiltInActivityFilter.NearCritical, isActive);
        }

        internal static readonly global::Da.Program.NearCriticalFilterSetter Instance = new global::Da.Program.NearCriticalFilterSetter();
    }

    [global::System.Serializable]
    internal sealed class NonCriticalFilterGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal NonCriticalFilterGetter()
        {
        }

        public override bool Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.filterGroupSortOptions.activeFilters.inner.Contains(Gantt.BuiltInActivityFilter.NonCritical);
        }

        internal static readonly global::Da.Program.NonCriticalFilterGetter Instance = new global::Da.Program.NonCriticalFilterGetter();
    }

    [global::System.Serializable]
    internal sealed class NonCriticalFilterSetter : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<bool, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal NonCriticalFilterSetter()
        {
        }

        public override global::Da.Program.Msg Invoke(bool isActive, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _)
        {
            return Program.Msg.NewSetGanttFilterIsActive(Gantt.BuiltInActivityFilter.NonCritical, isActive);
        }

        internal static readonly global::Da.Program.NonCriticalFilterSetter Instance = new global::Da.Program.NonCriticalFilterSetter();
    }

    [global::System.Serializable]
    internal sealed class UnstartedFilterGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal UnstartedFilterGetter()
        {
        }

        public override bool Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.filterGroupSortOptions.activeFilters.inner.Contains(Gantt.BuiltInActivityFilter.Unstarted);
        }

        internal static readonly global::Da.Program.UnstartedFilterGetter Instance = new global::Da.Program.UnstartedFilterGetter();
    }

    [global::System.Serializable]
    internal sealed class UnstartedFilterSetter : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<bool, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal UnstartedFilterSetter()
        {
        }

        public override global::Da.Program.Msg Invoke(bool isActive, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _)
        {
            return Program.Msg.NewSetGanttFilterIsActive(Gantt.BuiltInActivityFilter.Unstarted, isActive);
        }

        internal static readonly global::Da.Program.UnstartedFilterSetter Instance = new global::Da.Program.UnstartedFilterSetter();
    }

    [global::System.Serializable]
    internal sealed class InProgressFilterGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal InProgressFilterGetter()
        {
        }

        public override bool Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.filterGroupSortOptions.activeFilters.inner.Contains(Gantt.BuiltInActivityFilter.InProgress);
        }

        internal static readonly global::Da.Program.InProgressFilterGetter Instance = new global::Da.Program.InProgressFilterGetter();
    }

    [global::System.Serializable]
    internal sealed class InProgressFilterSetter : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<bool, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal InProgressFilterSetter()
        {
        }

        public override global::Da.Program.Msg Invoke(bool isActive, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _)
        {
            return Program.Msg.NewSetGanttFilterIsActive(Gantt.BuiltInActivityFilter.InProgress, isActive);
        }

        internal static readonly global::Da.Program.InProgressFilterSetter Instance = new global::Da.Program.InProgressFilterSetter();
    }

    [global::System.Serializable]
    internal sealed class CompleteFilterGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal CompleteFilterGetter()
        {
        }

        public override bool Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.filterGroupSortOptions.activeFilters.inner.Contains(Gantt.BuiltInActivityFilter.Complete);
        }

        internal static readonly global::Da.Program.CompleteFilterGetter Instance = new global::Da.Program.CompleteFilterGetter();
    }

    [global::System.Serializable]
    internal sealed class CompleteFilterSetter : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<bool, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal CompleteFilterSetter()
        {
        }

        public override global::Da.Program.Msg Invoke(bool isActive, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _)
        {
            return Program.Msg.NewSetGanttFilterIsActive(Gantt.BuiltInActivityFilter.Complete, isActive);
        }

        internal static readonly global::Da.Program.CompleteFilterSetter Instance = new global::Da.Program.CompleteFilterSetter();
    }

    [global::System.Serializable]
    internal sealed class IsExportingGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal IsExportingGetter()
        {
        }

        public override bool Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.exportVM.IsExporting;
        }

        internal static readonly global::Da.Program.IsExportingGetter Instance = new global::Da.Program.IsExportingGetter();
    }

    [global::System.Serializable]
    internal sealed class ShowExceptionLinesGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ShowExceptionLinesGetter()
        {
        }

        public override bool Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.showExceptionLines;
        }

        internal static readonly global::Da.Program.ShowExceptionLinesGetter Instance = new global::Da.Program.ShowExceptionLinesGetter();
    }

    [global::System.Serializable]
    internal sealed class ShowExceptionLinesSetter : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<bool, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ShowExceptionLinesSetter()
        {
        }

        public override global::Da.Program.Msg Invoke(bool show, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            if (model.screen.Equals(global::Da.Shared.Screen.Gantt, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer))
            {
                return Program.Msg.NewSetGanttShowExceptionLines(show);
            }

            return global::Da.Program.Msg.NoOp;
        }

        internal static readonly global::Da.Program.ShowExceptionLinesSetter Instance = new global::Da.Program.ShowExceptionLinesSetter();
    }

    [global::System.Serializable]
    internal sealed class ToggleExceptionLinesCommand : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ToggleExceptionLinesCommand()
        {
        }

        public override global::Da.Program.Msg Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            if (model.screen.Equals(global::Da.Shared.Screen.Gantt, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer))
            {
                return Program.Msg.NewSetGanttShowExceptionLines(!gantt.ganttViewState.showExceptionLines);
            }

            return global::Da.Program.Msg.NoOp;
        }

        internal static readonly global::Da.Program.ToggleExceptionLinesCommand Instance = new global::Da.Program.ToggleExceptionLinesCommand();
    }

    [global::System.Serializable]
    internal sealed class HasExportScheduleDataToGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal HasExportScheduleDataToGetter()
        {
        }

        public override bool Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.selectedRow.Tag == 1;
        }

        internal static readonly global::Da.Program.HasExportScheduleDataToGetter Instance = new global::Da.Program.HasExportScheduleDataToGetter();
    }

    [global::System.Serializable]
    internal sealed class HasExportBaselineScheduleToGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal HasExportBaselineScheduleToGetter()
        {
        }

        public override bool Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.selectedActivity.Tag == 1;
        }

        internal static readonly global::Da.Program.HasExportBaselineScheduleToGetter Instance = new global::Da.Program.HasExportBaselineScheduleToGetter();
    }

    [global::System.Serializable]
    internal sealed class HasExportSecondBaselineScheduleToGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal HasExportSecondBaselineScheduleToGetter()
        {
        }

        public override bool Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.selectedWbsNode.Tag == 1;
        }

        internal static readonly global::Da.Program.HasExportSecondBaselineScheduleToGetter Instance = new global::Da.Program.HasExportSecondBaselineScheduleToGetter();
    }

    [global::System.Serializable]
    internal sealed class SelectedActivityDetailsSubviewGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Shared.SelectedActivityDetailsSubView>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal SelectedActivityDetailsSubviewGetter()
        {
        }

        public override global::Da.Shared.SelectedActivityDetailsSubView Invoke(global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
        {
            var model = tupledArg.Item1;
            var gantt = tupledArg.Item2;
            return gantt.ganttViewState.selectedActivitySubView;
        }

        internal static readonly global::Da.Program.SelectedActivityDetailsSubviewGetter Instance = new global::Da.Program.SelectedActivityDetailsSubviewGetter();
    }

    [global::System.Serializable]
    internal sealed partial class GanttChangeSubViewMsg : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::Da.Shared.SelectedActivityDetailsSubView, global::System.Tuple<global::Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Program.Msg>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal GanttChangeSubViewMsg()
        {
        }
    }
}
