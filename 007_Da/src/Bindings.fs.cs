using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Da.Arrows.View;
using Da.Shared;
using Da.Views;
using Elmish.WPF;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Da {
    using DatasetTuple = System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>;

    public static partial class Program {
        public static FSharpList<Binding<DatasetTuple, Msg>> datasetBindings() =>
            ListModule.OfArray(new Binding<DatasetTuple, Msg>[] {
                Binding.oneWay<DatasetTuple, DateTime, Msg>(FuncConvert.FromFunc<DatasetTuple, DateTime>(m => m.Item2.RenderedInstant)).Invoke("RenderedInstant"),
                Binding.oneWay<DatasetTuple, DateTime, Msg>(FuncConvert.FromFunc<DatasetTuple, DateTime>(m => m.Item2.RenderedTargetFinish.ToDateTime())).Invoke("RenderedTargetFinish"),
                Binding.oneWay<DatasetTuple, double, Msg>(FuncConvert.FromFunc<DatasetTuple, double>(m => m.Item2.PushPullSummaryScalar.GetFactor())).Invoke("PushPullSummaryScalar"),
                Binding.oneWay<DatasetTuple, TimelinePartitionScheme[], Msg>(FuncConvert.FromFunc<DatasetTuple, TimelinePartitionScheme[]>(m => m.Item2.TimelinePartitionSchemes.ToArray())).Invoke("TimelinePartitionSchemes"),
                Binding.twoWay<DatasetTuple, int, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, int>(m => m.Item2.TimelinePartitionSchemeIndex),
                    FuncConvert.FromFunc<int, DatasetTuple, Msg>((v, m) => new Msg.SetTimelinePartitionSchemeIndex(v)),
                    null).Invoke("SelectedTimelinePartitionSchemeIndex"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.StepBackInTimeline), null).Invoke("StepBackCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.StepForwardInTimeline), null).Invoke("StepForwardCommand"),
                Binding.subModel<DatasetTuple, TimelineModule.RevisionSortKeys, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, TimelineModule.RevisionSortKeys>(m => m.Item2.QuadrantViewState.TimelineSequenceViews.RevisionSortKeys),
                    FuncConvert.FromFunc<Unit, FSharpList<Binding<Tuple<DatasetTuple, TimelineModule.RevisionSortKeys>, Msg>>>(_ => TimelineModule.Bindings.bindings())).Invoke("RevisionSortKeys"),
                Binding.oneWay<DatasetTuple, GeometryCalloutData, Msg>(FuncConvert.FromFunc<DatasetTuple, GeometryCalloutData>(m => m.Item2.QuadrantViewState.GeometryCalloutData)).Invoke("GeometryCalloutData"),
                Binding.oneWay<DatasetTuple, ITimelineNodeDetails, Msg>(FuncConvert.FromFunc<DatasetTuple, ITimelineNodeDetails>(m => m.Item2.QuadrantViewState.TimelineSequenceViews.SelectedTimelineNodeDetails)).Invoke("SelectedTimelineNodeDetails"),
                Binding.cmdParam<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, Msg>((p, m) => Msg.TimelineViewsMsg(new TimelineModule.Msg.ActivateActivityFromRevisionsTimelineNode())), null).Invoke("ActivateActivityCommand"),
                Binding.cmdParam<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, Msg>((p, m) => Msg.TimelineViewsMsg(new TimelineModule.Msg.ActivateActivityFromRevisionsTimelineNode())), null).Invoke("GoToSchedulingModeChange"),
                Binding.oneWay<DatasetTuple, Da.Report.Core.ReportData, Msg>(FuncConvert.FromFunc<DatasetTuple, Da.Report.Core.ReportData>(m => m.Item2.ReportViewState.ReportData)).Invoke("ReportData"),
                Binding.twoWay<DatasetTuple, CurCumChartSeriesMode, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, CurCumChartSeriesMode>(m => m.Item2.ReportViewState.ProjectFinishChart.CurCumChart.SeriesMode),
                    FuncConvert.FromFunc<CurCumChartSeriesMode, DatasetTuple, Msg>((v, m) => new Msg.Report(new Report.Msg.ProjectFinish(new Report.Msg.ProjectFinishMsg.ProjectFinishChartMsg(new CurCumChart.Msg.SeriesModeChange(v))))),
                    null).Invoke("ProjectFinishChartSeriesMode"),
                Binding.twoWay<DatasetTuple, CurCumChartXAxisMode, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, CurCumChartXAxisMode>(m => m.Item2.ReportViewState.ProjectFinishChart.CurCumChart.XAxisMode),
                    FuncConvert.FromFunc<CurCumChartXAxisMode, DatasetTuple, Msg>((v, m) => new Msg.Report(new Report.Msg.ProjectFinish(new Report.Msg.ProjectFinishMsg.ProjectFinishChartMsg(new CurCumChart.Msg.XAxisModeChange(v))))),
                    null).Invoke("ProjectFinishChartXAxisMode"),
                Binding.twoWay<DatasetTuple, CurCumChartSeriesMode, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, CurCumChartSeriesMode>(m => m.Item2.ReportViewState.CumAccelChart.SeriesMode),
                    FuncConvert.FromFunc<CurCumChartSeriesMode, DatasetTuple, Msg>((v, m) => new Msg.Report(new Report.Msg.CumAccel(new Report.Msg.CumAccelMsg.CurCumMsg(new CurCumChart.Msg.SeriesModeChange(v))))),
                    null).Invoke("CumAccelChartSeriesMode"),
                Binding.twoWay<DatasetTuple, CurCumChartXAxisMode, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, CurCumChartXAxisMode>(m => m.Item2.ReportViewState.CumAccelChart.XAxisMode),
                    FuncConvert.FromFunc<CurCumChartXAxisMode, DatasetTuple, Msg>((v, m) => new Msg.Report(new Report.Msg.CumAccel(new Report.Msg.CumAccelMsg.CurCumMsg(new CurCumChart.Msg.XAxisModeChange(v))))),
                    null).Invoke("CumAccelChartXAxisMode"),
                Binding.twoWay<DatasetTuple, CurCumChartSeriesMode, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, CurCumChartSeriesMode>(m => m.Item2.ReportViewState.ProjectRemDurChart.CurCumChart.SeriesMode),
                    FuncConvert.FromFunc<CurCumChartSeriesMode, DatasetTuple, Msg>((v, m) => new Msg.Report(new Report.Msg.ProjectRemainingDuration(new Report.Msg.ProjectRemainingDurationMsg.ProjectRemDurChartMsg(new CurCumChart.Msg.SeriesModeChange(v))))),
                    null).Invoke("ProjectRemDurChartSeriesMode"),
                Binding.twoWay<DatasetTuple, CurCumChartXAxisMode, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, CurCumChartXAxisMode>(m => m.Item2.ReportViewState.ProjectRemDurChart.CurCumChart.XAxisMode),
                    FuncConvert.FromFunc<CurCumChartXAxisMode, DatasetTuple, Msg>((v, m) => new Msg.Report(new Report.Msg.ProjectRemainingDuration(new Report.Msg.ProjectRemainingDurationMsg.ProjectRemDurChartMsg(new CurCumChart.Msg.XAxisModeChange(v))))),
                    null).Invoke("ProjectRemDurChartXAxisMode"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.LaunchReportExport), null).Invoke("LaunchReportExportCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.ExportReport), null).Invoke("ExportReportCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.CancelReportExport), null).Invoke("CancelReportExportCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.CloseReportExport), null).Invoke("CloseReportExportCommand"),
                Binding.oneWay<DatasetTuple, Da.Report.Core.ProjectOverviewData, Msg>(FuncConvert.FromFunc<DatasetTuple, Da.Report.Core.ProjectOverviewData>(m => m.Item2.ReportViewState.ReportData.Data.Overview)).Invoke("ReportProjectOverview"),
                Binding.oneWay<DatasetTuple, UtilFs.Collections.TypedIndexArray<Da.Report.Core.PeriodData>, Msg>(FuncConvert.FromFunc<DatasetTuple, UtilFs.Collections.TypedIndexArray<Da.Report.Core.PeriodData>>(m => m.Item2.ReportViewState.ReportData.Data.Periods)).Invoke("ReportPeriods"),
                Binding.oneWay<DatasetTuple, Da.Report.Core.PeriodData, Msg>(FuncConvert.FromFunc<DatasetTuple, Da.Report.Core.PeriodData>(m => m.Item2.ReportViewState.ReportData.CurrentPeriodData)).Invoke("ReportCurrentPeriodData"),
                Binding.oneWay<DatasetTuple, ReportSection, Msg>(FuncConvert.FromFunc<DatasetTuple, ReportSection>(m => m.Item2.ReportViewState.ReportCurrentView)).Invoke("ReportCurrentView"),
                Binding.oneWay<DatasetTuple, ObservableCollection<ActivityTimeSeries>, Msg>(FuncConvert.FromFunc<DatasetTuple, ObservableCollection<ActivityTimeSeries>>(m => new ObservableCollection<ActivityTimeSeries>(m.Item2.ReportViewState.ReportData.Data.ActiveActivityTimeSeries))).Invoke("ActiveActivityTimeSeries"),
                Binding.cmdParam<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, Msg>((p, m) => new Msg.ActivityTimeSeriesReordered((ActivityTimeSeries)p)), null).Invoke("ActivityTimeSeriesReorderedCommand"),
                Binding.cmdParam<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, Msg>((p, m) => new Msg.AddActivityTimeSeries(p)), null).Invoke("AddActivityTimeSeriesCommand"),
                Binding.cmdParam<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, Msg>((p, m) => new Msg.RemoveActivityTimeSeries(p)), null).Invoke("RemoveActivityTimeSeriesCommand"),
                Binding.twoWay<DatasetTuple, int, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, int>(m => m.Item2.ReportViewState.ReportData.Data.CurrentPeriodNumber.Item),
                    FuncConvert.FromFunc<int, DatasetTuple, Msg>((v, m) => new Msg.SetReportCurrentPeriod(v)),
                    null).Invoke("ReportCurrentPeriod"),
                Binding.cmdParamIf<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, FSharpValueOption<Msg>>((p, m) => FSharpValueOption<Msg>.NewValueSome(new Msg.NavigateToReportSection((ReportSection)p))), null, null).Invoke("NavigateToSectionCommand"),
                Binding.cmdParamIf<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, FSharpValueOption<Msg>>((p, m) => FSharpValueOption<Msg>.NewValueSome(new Msg.GoToReportPeriodDetail())), null, null).Invoke("GoToPeriodDetailCommand"),
                Binding.cmdParamIf<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, FSharpValueOption<Msg>>((p, m) => FSharpValueOption<Msg>.NewValueSome(new Msg.GoToReportPeriodDetail())), null, null).Invoke("GoToPeriodOverviewCommand"),
                Binding.cmdParamIf<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, FSharpValueOption<Msg>>((p, m) => FSharpValueOption<Msg>.NewValueSome(new Msg.GoToReportPeriodCumAccelDetail())), null, null).Invoke("GoToPeriodCumAccelDetailCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GoToArrowsAnalysis), null).Invoke("GoToArrowsAnalysisCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GoToSimulationAnalysis), null).Invoke("GoToSimulationAnalysisCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GoToTimelineViewNode), null).Invoke("GoToRevisionsTimelineNodeCommand"),
                Binding.cmdParam<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, Msg>((p, m) => new Msg.ArrowsAnalysisMsg(new Da.Arrows.View.ArrowsAnalysisMsg.ArrowClicked(p))), null).Invoke("ArrowsAnalysisArrowClickedCommand"),
                Binding.cmdParam<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, Msg>((p, m) => {
                    // The command parameter must be a Tuple of Guid and bool, in that order,
                    // naming the path and whether it is now expanded. Any other shape throws on
                    // this cast.
                    var (pathId, expand) = (Tuple<Guid, bool>)p;
                    // The message takes the arguments in the opposite order from the tuple: expand
                    // first, then pathId. Keep that order when either side changes.
                    return new Msg.ArrowsAnalysisMsg(new Da.Arrows.View.ArrowsAnalysisMsg.ScenarioTableMsg(new Da.Arrows.View.ScenarioTableMsg.ToggleExpandForPath(expand, pathId)));
                }), null).Invoke("ArrowsAnalysisTableRowExpandedCollapsedCommand"),
                Binding.oneWay<DatasetTuple, ArrowsAnalysisVM, Msg>(FuncConvert.FromFunc<DatasetTuple, ArrowsAnalysisVM>(m => m.Item2.ArrowsAnalysisVM)).Invoke("ArrowsAnalysisVM"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => new Msg.ArrowsAnalysisMsg(new Da.Arrows.View.ArrowsAnalysisMsg.ScenariosTableMsg(new Da.Arrows.View.ScenariosTableMsg.CellValueChange(FSharpOption<string>.None, m.Item1.DataModel.Value.ArrowsAnalysis.Scenario.Id)))), null).Invoke("ArrowsAnalysisUpdateCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.ArrowsAnalysisScenarioNew), null).Invoke("ArrowsAnalysisNewScenarioCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => new Msg.ArrowsAnalysisMsg(new Da.Arrows.View.ArrowsAnalysisMsg.ScenariosTableMsg(new Da.Arrows.View.ScenariosTableMsg.DeleteScenario(m.Item1.DataModel.Value.ArrowsAnalysis.Scenario.Id)))), null).Invoke("ArrowsAnalysisDeleteScenarioCommand"),
                Binding.cmdParam<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, Msg>((p, m) => new Msg.ArrowsAnalysisMsg(new Da.Arrows.View.ArrowsAnalysisMsg.ScenarioTableMsg(new Da.Arrows.View.ScenarioTableMsg.DemonstratePathImpact((Guid)p)))), null).Invoke("ArrowsAnalysisDemonstratePathImpactCommand"),
                Binding.cmdParam<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, Msg>((p, m) => new Msg.ArrowsAnalysisMsg(new Da.Arrows.View.ArrowsAnalysisMsg.ScenarioTableMsg(new Da.Arrows.View.ScenarioTableMsg.ExpandPath((ActivityId)p)))), null).Invoke("ArrowsAnalysisExpandPathCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => new Msg.ArrowsAnalysisMsg(new Da.Arrows.View.ArrowsAnalysisMsg.ScenarioTableMsg(new Da.Arrows.View.ScenarioTableMsg.ResetExpandCollapse()))), null).Invoke("ArrowsAnalysisRestorePathsCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => new Msg.ArrowsAnalysisMsg(new Da.Arrows.View.ArrowsAnalysisMsg.ScenariosTableMsg(new Da.Arrows.View.ScenariosTableMsg.ResetViewport()))), null).Invoke("ArrowsAnalysisResetViewportCommand"),
                Binding.cmdParam<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, Msg>((p, m) => new Msg.FindActivity((Guid)p)), null).Invoke("SelectActivityCommand"),
                Binding.cmdParam<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, Msg>((p, m) => new Msg.FindActivityBar((Guid)p)), null).Invoke("FindActivityCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GanttMsg(new Gantt.Msg.FindSpaceBarPressed(new GanttModule.ActiveRowPath(m.Item1.GanttState.ActiveTableActiveRow, SchedulingMode.NewSchedulingMode(m.Item1.UserModel.SchedulingMode, m.Item1.DataModel.IsSome)), m.Item1.UserModel.IsGanttLocked, WpfExtensions.ToPoint(m.Item1.GanttState.SplitPanePosition)))), null).Invoke("SpaceBarCommand"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.IsGanttLocked),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetIsLocked(v))),
                    null).Invoke("GanttIsLocked"),
                Binding.oneWay<DatasetTuple, ActivitySortField[], Msg>(FuncConvert.FromFunc<DatasetTuple, ActivitySortField[]>(m => ActivitySortField.SortFields)).Invoke("GanttSortFields"),
                Binding.twoWay<DatasetTuple, int, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, int>(m => m.Item1.UserModel.GanttSortField.Index(ActivitySortField.SortFields)),
                    FuncConvert.FromFunc<int, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetGroupAndSortField(ActivitySortField.SortFields[v]))),
                    null).Invoke("SelectedGanttSortFieldIndex"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.GanttSortIsAscending),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetGroupAndSortIsAscending(v))),
                    null).Invoke("GanttSortFieldIsAscending"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.GanttIsGroupedByWbs),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetGroupByWbs(v))),
                    null).Invoke("GanttIsGroupedByWbs"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.GanttIsFilteringEnabled),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetIsFilteringEnabled(v))),
                    null).Invoke("GanttIsFilteringEnabled"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.GanttMustAllFiltersMatch),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetMustAllFiltersMatch(v))),
                    null).Invoke("GanttMustAllFiltersMatch"),
                Binding.oneWay<DatasetTuple, bool, Msg>(FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.IsGanttCustomOptionApplied)).Invoke("GanttIsCustomSortOrGroupApplied"),
                Binding.oneWay<DatasetTuple, bool, Msg>(FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.IsGanttCustomOptionSet)).Invoke("GanttHasCustomOptions"),
                Binding.oneWay<DatasetTuple, Gantt.ExportVM, Msg>(FuncConvert.FromFunc<DatasetTuple, Gantt.ExportVM>(m => m.Item1.UserModel.GanttExportVM)).Invoke("GanttExportVM"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GanttMsg(new Gantt.Msg.LaunchExportDialog(SeqModule.Last(SeqModule.Indexed(m.Item1.DataModel.Value.Schedule.Periods)).Item1))), null).Invoke("LaunchGanttExportCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GanttMsg(new Gantt.Msg.LaunchExportDialog(SeqModule.Head(SeqModule.Indexed(m.Item1.DataModel.Value.Schedule.Periods)).Item1))), null).Invoke("LaunchGanttExportForHalfStepCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GanttMsg(new Gantt.Msg.LaunchExportDialog(0))), null).Invoke("LaunchGanttExportForPeriodStartCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GanttMsg(new Gantt.Msg.ExportTable(m.Item1.UserModel.GanttExportVM))), null).Invoke("ExportGanttCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GanttMsg(new Gantt.Msg.CancelExportTable())), null).Invoke("CancelGanttExportCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GanttMsg(new Gantt.Msg.CloseExportTable())), null).Invoke("CloseGanttExportCommand"),
                Binding.oneWay<DatasetTuple, CommandManagerCommand, Msg>(FuncConvert.FromFunc<DatasetTuple, CommandManagerCommand>(m => m.Item1.GanttState.CollapseAllCommand)).Invoke("GanttCollapseAllCommand"),
                Binding.oneWay<DatasetTuple, CommandManagerCommand, Msg>(FuncConvert.FromFunc<DatasetTuple, CommandManagerCommand>(m => m.Item1.GanttState.ExpandAllCommand)).Invoke("GanttExpandAllCommand"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.GanttDrivingPathFilterIsActive),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetIsDrivingPathFilterActive(v))),
                    null).Invoke("GanttDrivingPathFilterIsActive"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.GanttPeriodDrivingPathFilterIsActive),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetIsPeriodDrivingPathFilterActive(v))),
                    null).Invoke("GanttPeriodDrivingPathFilterIsActive"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.GanttAllPeriodsDrivingPathFilterIsActive),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetIsAllPeriodsDrivingPathFilterActive(v))),
                    null).Invoke("GanttAllPeriodsDrivingPathFilterIsActive"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.GanttCriticalFilterIsActive),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetIsCriticalFilterActive(v))),
                    null).Invoke("GanttCriticalFilterIsActive"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.GanttNearCriticalFilterIsActive),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetIsNearCriticalFilterActive(v))),
                    null).Invoke("GanttNearCriticalFilterIsActive"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.GanttNonCriticalFilterIsActive),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetIsNonCriticalFilterActive(v))),
                    null).Invoke("GanttNonCriticalFilterIsActive"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.GanttUnstartedFilterIsActive),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetIsUnstartedFilterActive(v))),
                    null).Invoke("GanttUnstartedFilterIsActive"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.GanttInProgressFilterIsActive),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetIsInProgressFilterActive(v))),
                    null).Invoke("GanttInProgressFilterIsActive"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.GanttCompleteFilterIsActive),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetIsCompleteFilterActive(v))),
                    null).Invoke("GanttCompleteFilterIsActive"),
                Binding.oneWay<DatasetTuple, bool, Msg>(FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.GanttBarHistoryIsShown)).Invoke("ShowBarHistory"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.ShowExceptionLines),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetShowExceptionLines(v))),
                    null).Invoke("ShowExceptionLines"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GanttMsg(new Gantt.Msg.ToggleShowExceptionLines())), null).Invoke("ToggleShowExceptionLinesCommand"),
                Binding.oneWay<DatasetTuple, bool, Msg>(FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.GanttState.ActiveTableActiveRow.IsSome)).Invoke("GanttHasSelectedRow"),
                Binding.oneWay<DatasetTuple, bool, Msg>(FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.GanttState.ActiveTableActiveRow.IsSome)).Invoke("GanttHasSelectedActivity"),
                Binding.oneWay<DatasetTuple, bool, Msg>(FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.GanttState.ActiveTableActiveRow.IsNone)).Invoke("GanttHasSelectedWbsNode"),
                Elmish.WPF.Extensions.__n20c0592e103ec20937268984<Msg, DatasetTuple>(Msg.GanttMoveSelectionDown, null).Invoke("GanttMoveSelectionDownCommand"),
                Elmish.WPF.Extensions.__n20c0592e103ec20937268984<Msg, DatasetTuple>(Msg.GanttMoveSelectionUp, null).Invoke("GanttMoveSelectionUpCommand"),
                Binding.twoWay<DatasetTuple, SelectedActivityDetailsSubView, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, SelectedActivityDetailsSubView>(m => m.Item1.UserModel.GanttSelectedActivityCurrentSubView),
                    FuncConvert.FromFunc<SelectedActivityDetailsSubView, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetSelectedActivityCurrentSubView(v))),
                    null).Invoke("GanttSelectedActivityCurrentSubView"),
                Binding.cmdParamIf<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, FSharpValueOption<Msg>>((p, m) => FSharpValueOption<Msg>.NewValueSome(new Msg.FindNode((Guid)p))), null, null).Invoke("FindNodeCommand"),
                Binding.cmdParamIf<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, FSharpValueOption<Msg>>((p, m) => FSharpValueOption<Msg>.NewValueSome(new Msg.FindActivityBarByCode((Guid)p))), null, null).Invoke("FindActivityBarByCodeCommand"),
                Binding.cmdParamIf<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, FSharpValueOption<Msg>>((p, m) => FSharpValueOption<Msg>.NewValueSome(new Msg.FindActiveActivityRowByInactiveRowId((Guid)p))), null, null).Invoke("FindActiveActivityRowByInactiveRowIdCommand"),
                Binding.cmdParam<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, Msg>((p, m) => new Msg.SetCurrentInstant((RelativeInstant)p)), null).Invoke("SetCurrentInstantCommand"),
                Binding.cmdParam<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, Msg>((p, m) => new Msg.MoveCurrentInstant((RelativeInstant)p)), null).Invoke("MoveCurrentInstantCommand"),
                Binding.oneWay<DatasetTuple, NetworkRenderInputs, Msg>(FuncConvert.FromFunc<DatasetTuple, NetworkRenderInputs>(m => m.Item1.DataModel.Value.QuadrantViewState.NetworkRenderInputs)).Invoke("NetworkRenderInputs"),
                Binding.oneWay<DatasetTuple, LabelsMode[], Msg>(FuncConvert.FromFunc<DatasetTuple, LabelsMode[]>(m => SeqModule.ToArray(LabelsMode.AllModes))).Invoke("LabelModes"),
                Binding.twoWay<DatasetTuple, int, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, int>(m => Array.IndexOf(SeqModule.ToArray(LabelsMode.AllModes), m.Item1.UserModel.SelectedLabelsMode)),
                    FuncConvert.FromFunc<int, DatasetTuple, Msg>((v, m) => Msg.NetworkMsg(new Annotations.Msg.SetLabelsMode(LabelsMode.AllModes[v]))),
                    null).Invoke("SelectedLabelModeIndex"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.IsLegendExpanded),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => Msg.LegendPaneMsg(Annotations.Msg.AppMsg(new AppMsg.SetIsLegendPaneCollapsed(!v)))),
                    null).Invoke("IsLegendPaneExpanded"),
                Binding.oneWay<DatasetTuple, bool, Msg>(FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.IsColorModeSet)).Invoke("IsColorModeSet"),
                Binding.oneWay<DatasetTuple, ColorsMode[], Msg>(FuncConvert.FromFunc<DatasetTuple, ColorsMode[]>(m => SeqModule.ToArray(ColorsMode.AllModes))).Invoke("ColorModes"),
                Binding.twoWay<DatasetTuple, int, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, int>(m => Array.IndexOf(SeqModule.ToArray(ColorsMode.AllModes), m.Item1.UserModel.SelectedColorsMode)),
                    FuncConvert.FromFunc<int, DatasetTuple, Msg>((v, m) => Msg.NetworkMsg(new Annotations.Msg.SetColorsMode(ColorsMode.AllModes[v]))),
                    null).Invoke("SelectedColorModeIndex"),
                Binding.oneWay<DatasetTuple, Annotations.DatasetModel<Gantt.GanttViewState>, Msg>(FuncConvert.FromFunc<DatasetTuple, Annotations.DatasetModel<Gantt.GanttViewState>>(m => m.Item2)).Invoke("VertexHoverDataLookup"),
                Binding.cmdParamIf<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, FSharpValueOption<Msg>>((p, m) => FSharpValueOption<Msg>.NewValueSome(new Msg.SelectNode((DrivingPathFields)p))), null, null).Invoke("SelectNodeCommand"),
                Binding.cmdParamIf<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, FSharpOption<Msg>>((p, m) => FSharpOption<Msg>.Some(new Msg.ActivityNameClicked((FSharpOption<DrivingPathFields>)p))), null, null).Invoke("ActivityNameClickedCommand"),
                Binding.oneWay<DatasetTuple, bool, Msg>(FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.IsWbsTreeVisible)).Invoke("IsWbsTreeVisible"),
                Binding.oneWay<DatasetTuple, bool, Msg>(FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.AreCalendarViewsVisible)).Invoke("AreCalendarViewsVisible"),
                Binding.oneWay<DatasetTuple, bool, Msg>(FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.AreConstraintViewsVisible)).Invoke("AreConstraintViewsVisible"),
                Binding.oneWay<DatasetTuple, bool, Msg>(FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.AreTimeRangeViewsVisible)).Invoke("AreTimeRangeViewsVisible"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.IsDelayAnnotationDisplayed),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => new Msg.ToggleIsDelayAnnotationDisplayed()),
                    null).Invoke("ShowDelayAnnotations"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GanttMsg(new Gantt.Msg.SelectAll())), null).Invoke("SelectAllCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => new Msg.TryActivateViewActivityId(m.Item1.GanttState.ActiveTableActiveRow.Value)), null).Invoke("CtrlDCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.TimelineViewsMsg(new TimelineModule.Msg.NavigateToPredecessorViewInRevisions())), null).Invoke("CtrlPCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.TimelineViewsMsg(new TimelineModule.Msg.NavigateToSuccessorViewInRevisions())), null).Invoke("CtrlNCommand"),
                Binding.twoWayOpt<DatasetTuple, AnnotationPage[], Msg>(
                    FuncConvert.FromFunc<DatasetTuple, FSharpValueOption<AnnotationPage[]>>(m => m.Item1.UserModel.AnnotationPages),
                    FuncConvert.FromFunc<FSharpValueOption<AnnotationPage[]>, DatasetTuple, Msg>((v, m) => new Msg.ChangeAnnotationPageArray(v)),
                    null).Invoke("AnnotationPages"),
                Binding.oneWay<DatasetTuple, int, Msg>(FuncConvert.FromFunc<DatasetTuple, int>(m => m.Item1.UserModel.SelectedAnnotationPageNumber)).Invoke("SelectedAnnotationPageNumber"),
                Binding.oneWay<DatasetTuple, int, Msg>(FuncConvert.FromFunc<DatasetTuple, int>(m => m.Item1.UserModel.SelectedAnnotationPageNumberOffset)).Invoke("SelectedAnnotationPageNumberOffset"),
                Binding.oneWay<DatasetTuple, AnnotationPage, Msg>(FuncConvert.FromFunc<DatasetTuple, AnnotationPage>(m => m.Item1.UserModel.SelectedAnnotationPage)).Invoke("SelectedAnnotationPage"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GanttMsg(new Gantt.Msg.PrevPage())), null).Invoke("PrevAnnotationPageCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GanttMsg(new Gantt.Msg.NextPage())), null).Invoke("NextAnnotationPageCommand"),
                Binding.twoWay<DatasetTuple, ElementHandle, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, ElementHandle>(m => m.Item1.GanttState.ActivityViewHandle),
                    FuncConvert.FromFunc<ElementHandle, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetActivityViewHandle(v))),
                    null).Invoke("SelectedActivityViewHandle"),
                Binding.oneWay<DatasetTuple, bool, Msg>(FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.IsEditingNearCritical)).Invoke("IsEditingNearCritical"),
                Binding.twoWay<DatasetTuple, double, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, double>(m => m.Item1.UserModel.NearCriticalHours),
                    FuncConvert.FromFunc<double, DatasetTuple, Msg>((v, m) => Msg.AppMsg(new AppMsg.SetNearCriticalHours(v))),
                    null).Invoke("NearCriticalHours"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.AppMsg(new AppMsg.SetEditNearCriticalMode(FSharpOption<FSharpChoice<Unit, Unit>>.Some(FSharpChoice<Unit, Unit>.NewChoice1Of2(null))))), null).Invoke("StartNearCriticalEditCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.AppMsg(new AppMsg.SetEditNearCriticalMode(FSharpOption<FSharpChoice<Unit, Unit>>.Some(FSharpChoice<Unit, Unit>.NewChoice2Of2(null))))), null).Invoke("CancelNearCriticalEditCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GanttMsg(new Gantt.Msg.SubmitNearCriticalEdit())), null).Invoke("SubmitNearCriticalEditCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GanttMsg(new Gantt.Msg.ClearNearCriticalEdit())), null).Invoke("ClearNearCriticalCommand"),
                Binding.oneWay<DatasetTuple, Annotations.SimulationSettingsVM, Msg>(FuncConvert.FromFunc<DatasetTuple, Annotations.SimulationSettingsVM>(m => m.Item1.DerivedState.AnalysisSettingsVM.Value)).Invoke("AnalysisSettingsVM"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => new Msg.AnalysisSettingsMsg(new AnalysisSettings.Msg.OpenForm(new AnalysisSettings.FormMode.Create()))), null).Invoke("OpenAnalysisSettingsCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => new Msg.AnalysisSettingsMsg(new AnalysisSettings.Msg.OpenForm(new AnalysisSettings.FormMode.Update(m.Item1.DerivedState.AnalysisSettingsVM.Value.OverrideId)))), null).Invoke("UpdateAnalysisSettingsCommand"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => new Msg.AnalysisSettingsMsg(new AnalysisSettings.Msg.CloseForm())), null).Invoke("CloseAnalysisSettingsCommand"),
                Binding.subModelSeq<DatasetTuple, WbsTrees.WbsNodeView[], WbsTrees.WbsNodeView, int, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, WbsTrees.WbsNodeView[]>(m => ArrayModule.Filter(FuncConvert.FromFunc<WbsTrees.WbsNodeView, bool>(x => x.IsRoot), m.Item1.WbsTreeViewState.WholeTree.NodeLookup)),
                    FuncConvert.FromFunc<WbsTrees.WbsNodeView, int>(x => x.WbsNodePk),
                    FuncConvert.FromFunc<Unit, FSharpList<Binding<Tuple<DatasetTuple, WbsTrees.WbsNodeView>, Msg>>>(_ =>
                        ListModule.Map(
                            FuncConvert.FromFunc<Binding<WbsTrees.WbsNodeView, WbsTrees.Msg>, Binding<Tuple<DatasetTuple, WbsTrees.WbsNodeView>, Msg>>(b =>
                                Binding.mapMsg(
                                    FuncConvert.FromFunc<WbsTrees.Msg, Msg>(msg => Msg.WbsTreeViewMsg(msg)),
                                    Binding.mapModel(FuncConvert.FromFunc<Tuple<DatasetTuple, WbsTrees.WbsNodeView>, WbsTrees.WbsNodeView>(t => t.Item2), b))),
                            WbsTreesBindings.WbsNodeUiBindings.bindings()))).Invoke("WbsRootNodes"),
                Binding.oneWay<DatasetTuple, Annotations.ActivityConstraintView[], Msg>(FuncConvert.FromFunc<DatasetTuple, Annotations.ActivityConstraintView[]>(m => m.Item1.AnnotationsModel.ActivityConstraintViews)).Invoke("ConstraintViews"),
                Binding.oneWay<DatasetTuple, Types.CalendarView[], Msg>(FuncConvert.FromFunc<DatasetTuple, Types.CalendarView[]>(m => m.Item1.AnnotationsModel.CalendarViews)).Invoke("CalendarViews"),
                Binding.oneWay<DatasetTuple, Annotations.TimeRangeView[], Msg>(FuncConvert.FromFunc<DatasetTuple, Annotations.TimeRangeView[]>(m => m.Item1.AnnotationsModel.TimeRangeViews)).Invoke("TimeRangeViews"),
                Binding.oneWay<DatasetTuple, Annotations.GlobalActivityViews, Msg>(FuncConvert.FromFunc<DatasetTuple, Annotations.GlobalActivityViews>(m => m.Item1.AnnotationsModel.ActivityViews)).Invoke("ActivityViews"),
                Binding.oneWay<DatasetTuple, bool, Msg>(FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.IsFindActive)).Invoke("OpenSearchWhenGainingVisibility"),
                Binding.twoWay<DatasetTuple, bool, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item1.UserModel.IsFindActive),
                    FuncConvert.FromFunc<bool, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.ToggleIsFindActive(m.Item1.GanttState.Find.DerivedStateOpt, !v))),
                    null).Invoke("IsFindActive"),
                Binding.oneWay<DatasetTuple, bool, Msg>(FuncConvert.FromFunc<DatasetTuple, bool>(m => m.Item2.FindActivityId.IsSome)).Invoke("IsFindHighlighting"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GanttMsg(new Gantt.Msg.ToggleIsFindActive(m.Item1.GanttState.Find.DerivedStateOpt, true))), null).Invoke("ToggleIsFindActiveCommand"),
                Binding.twoWayOpt<DatasetTuple, ElementHandle, Msg>(
                    FuncConvert.FromFunc<DatasetTuple, FSharpValueOption<ElementHandle>>(m => FSharpValueOption<ElementHandle>.NewValueSome(ValueOptionModule.DefaultValue(m.Item1.GanttState.ActivityViewHandle, m.Item1.GanttState.ActivityViewToFindHandle))),
                    FuncConvert.FromFunc<FSharpValueOption<ElementHandle>, DatasetTuple, Msg>((v, m) => Msg.GanttMsg(new Gantt.Msg.SetActivityToFindHandle(v))),
                    null).Invoke("ActivityViewToFindHandle"),
                Binding.cmd<DatasetTuple, Msg>(FuncConvert.FromFunc<DatasetTuple, Msg>(m => Msg.GanttMsg(new Gantt.Msg.FocusOnActivityBar(m.Item2.FindActivityId.Value))), null).Invoke("FocusOnFoundActivityCommand"),
                Binding.oneWay<DatasetTuple, Screen, Msg>(FuncConvert.FromFunc<DatasetTuple, Screen>(m => Screen.Instance)).Invoke("Screen"),
                Binding.cmdParam<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, Msg>((p, m) => new Msg.AnalysisSettingsMsg(new AnalysisSettings.Msg.CopyToClipboard(m.Item1.DerivedState.AnalysisSettingsVM.Value.AnalysisSettings.CurrentText))), null).Invoke("CopyTextCommand"),
                Binding.cmdParam<DatasetTuple, Msg>(FuncConvert.FromFunc<object, DatasetTuple, Msg>((p, m) => new Msg.GoToUrl(m.Item1.DerivedState.AnalysisSettingsVM.Value.AnalysisSettings.CurrentUrl)), null).Invoke("GoToUrlCommand"),
                Binding.oneWay<DatasetTuple, Da.Report.ActivityHistograms.CumAccelPeriodTotals, Msg>(FuncConvert.FromFunc<DatasetTuple, Da.Report.ActivityHistograms.CumAccelPeriodTotals>(m => m.Item2.ReportViewState.CumAccerDetail.CumAccelPeriodTotals)).Invoke("ReportCumAccelDetailPeriodTotals"),
                Binding.oneWay<DatasetTuple, int, Msg>(FuncConvert.FromFunc<DatasetTuple, int>(m => m.Item2.ReportViewState.CumAccerDetail.CumAccelPeriodTotals.CumulativeByActivity.Keys.Length)).Invoke("ReportCumAccelDetailPeriodNumRows"),
            });
    }
}
