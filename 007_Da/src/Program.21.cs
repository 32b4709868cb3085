using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Elmish;
using UtilFs.Collections;

namespace Da {
public static partial class Program {
	internal sealed partial class ApplyAnalysisSettingsUpdate :
		FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>>> {

		public override Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>> Invoke(Annotations.DatasetModel<Gantt.GanttViewState> dataset) {
			// Simulation parameters are built from the edited settings, not the applied ones, so
			// the reanalysis uses the values the user just chose.
			Simulation.SimulationParameters simParams = new Simulation.SimulationParameters(dataset.Partitioned.Simulated.Inputs.Activities, dataset.Partitioned.Simulated.Inputs.Calendars, dataset.SimulationSettings.EditedAnalysisSettings.ActivityProgressMode, dataset.SimulationSettings.EditedAnalysisSettings.TreatIrregularActualsAsProgress, dataset.SimulationSettings.EditedAnalysisSettings.UseSyntheticActuals);
			// The three settings are written under fixed key strings; values saved earlier are
			// read back under these keys, so renaming one would lose the stored setting.
			Database.tryWriteDatasetSetting(appCtx.DatabaseMetadata, dataset.DatasetID, "activity progress mode (RD changes)", Serialization.ActivityProgressMode.serialize(simParams.ActivityProgressMode));
			Database.tryWriteDatasetSetting(appCtx.DatabaseMetadata, dataset.DatasetID, "treat irregular actuals as progress", simParams.TreatIrregularActualsAsProgress ? "true" : "false");
			Database.tryWriteDatasetSetting(appCtx.DatabaseMetadata, dataset.DatasetID, "create synthetic actuals", simParams.UseSyntheticActuals ? "true" : "false");
			// Only the modal changes, to the calculation progress display; the dataset stays
			// untouched until the reanalysis completes.
			Program.Model newModel = new Program.Model(model.IsSettingsChanged, model.IsNonDaAssociatedChanged, model.IsProcessing, Program.ModalDisplay.CalculationProgress, model.CurrentDataset, model.ArrowsGridCtrl, model.AppSettings, model.TimelineZoom, model.TimelineSelectedNodes, model.CollapsedNodes, model.CollapsingNodes, model.MsProjectProcessingError, model.LastMsProjectProcessingInfo, model.TimelineSelectedNode, model.FrameTime, model.GanttCtrl, model.ActivityHistogramsCtrl, model.ActivityHistogramsSelection, model.ArrowsCtrl, model.NetworkCtrl, model.ReportCtrl, model.TimelineNodeDetailsCtrl, model.SettingsCtrl, model.ProcessingProgress, model.AnnotationsCtrl);
			FSharpFunc<Unit, FSharpAsync<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>>> closure1 = new RecalculateSettingsAsync(appCtx, services, model, dataset, simParams);
			// The async work result turns into a completion or cancel message, and an exception
			// becomes ErrorOccurred, so the progress modal is always followed by a message.
			return new Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>>(newModel, Cmd.OfAsync.either<Unit, Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>, Program.Msg>(closure1, null, ReanalysisResultToMsg.Instance, ErrorToMsg.Instance));
		}
	}

	[CompilationMapping(SourceConstructFlags.Closure)]
	[Serializable]
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	internal sealed class ProcessingProgressUpdater {
		public Program.Model model;

		public ProcessingProgressUpdater(Program.Model model) {
			this.model = model;
		}

		internal void Invoke(DelayCalculation.CalculationProgress progress) {
			// Called from the progress reporter; progress values are copied into the existing
			// progress object instead of building a new model.
			this.model.ProcessingProgress.UpdateProperties(progress);
		}
	}

	[CompilationMapping(SourceConstructFlags.Closure)]
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	[Serializable]
	internal sealed class RecalculateSettingsTaskFactory {
		public Types.ApplicationContext appCtx;
		public Program.Services services;
		public Program.Model model;
		public Annotations.DatasetModel<Gantt.GanttViewState> dataset;
		public Simulation.SimulationParameters simParams;
		public System.IProgress<DelayCalculation.CalculationProgress> progress;
		public Task ganttStoppingTask;

		public RecalculateSettingsTaskFactory(Types.ApplicationContext appCtx, Program.Services services, Program.Model model, Annotations.DatasetModel<Gantt.GanttViewState> dataset, Simulation.SimulationParameters simParams, System.IProgress<DelayCalculation.CalculationProgress> progress, Task ganttStoppingTask) {
			this.appCtx = appCtx;
			this.services = services;
			this.model = model;
			this.dataset = dataset;
			this.simParams = simParams;
			this.progress = progress;
			this.ganttStoppingTask = ganttStoppingTask;
		}

		internal Task<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>> Invoke() {
			// Runs the recalculation after the given Gantt stopping task, with no cancellation
			// argument passed here.
			return Program.recalculateSettings(appCtx, services, model, dataset, simParams, progress, ganttStoppingTask, null);
		}
	}

	[Serializable]
	internal sealed class RecalculateSettingsAsync : FSharpFunc<Unit, FSharpAsync<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>>> {
		public Types.ApplicationContext appCtx;
		public Program.Services services;
		public Program.Model model;
		public Annotations.DatasetModel<Gantt.GanttViewState> dataset;
		public Simulation.SimulationParameters simParams;

		[DebuggerNonUserCode]
		internal RecalculateSettingsAsync(Types.ApplicationContext appCtx, Program.Services services, Program.Model model, Annotations.DatasetModel<Gantt.GanttViewState> dataset, Simulation.SimulationParameters simParams) {
			this.appCtx = appCtx;
			this.services = services;
			this.model = model;
			this.dataset = dataset;
			this.simParams = simParams;
		}

		public override FSharpAsync<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>> Invoke(Unit x) {
			return Program.awaitRecalculation(Program.makeRecalculateSettingsTask(appCtx, services, model, dataset, simParams, x));
		}
	}

	[Serializable]
	internal sealed class ReanalysisResultToMsg : FSharpFunc<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>, Program.Msg> {
		internal static readonly ReanalysisResultToMsg Instance = new ReanalysisResultToMsg();

		[DebuggerNonUserCode]
		internal ReanalysisResultToMsg() {
		}

		public override Program.Msg Invoke(Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>> result) {
			// A cancelled run asks for the analysis settings to be restored, since the new
			// settings were already written to the database before the run started.
			if (result.IsCanceled) {
				return Program.Msg.NewCancelDatasetProcessing(Program.RestorationStep.RestoreAnalysisSettings);
			}
			// Any result that is not cancelled is treated as Complete; a new case in Cancellable
			// would make this cast throw.
			Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>.Complete value = (Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>.Complete)result;
			return Program.Msg.NewReanalysisCompletedAfterAnalysisSettingsUpdated(value.Item.Item1, value.Item.Item2);
		}
	}

	[Serializable]
	internal sealed class ErrorToMsg : FSharpFunc<Exception, Program.Msg> {
		internal static readonly ErrorToMsg Instance = new ErrorToMsg();

		[DebuggerNonUserCode]
		internal ErrorToMsg() {
		}

		public override Program.Msg Invoke(Exception Item) {
			return Program.Msg.NewErrorOccurred(Item);
		}
	}

	[Serializable]
	internal sealed class ReanalysisFollowUpUpdate : FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>>> {
		public Types.ApplicationContext appCtx;
		public Program.Model model;
		public Da.Arrows.Core.PartitionedDataset partitioned;
		public Da.Arrows.View.ArrowsAnalysisResults arrowsAnalysisResults;

		[DebuggerNonUserCode]
		internal ReanalysisFollowUpUpdate(Types.ApplicationContext appCtx, Program.Model model, Da.Arrows.Core.PartitionedDataset partitioned, Da.Arrows.View.ArrowsAnalysisResults arrowsAnalysisResults) {
			this.appCtx = appCtx;
			this.model = model;
			this.partitioned = partitioned;
			this.arrowsAnalysisResults = arrowsAnalysisResults;
		}
	}

	[Serializable]
	internal sealed class SimulationIndexSelector : FSharpFunc<Simulation.DiffSimulation, int> {
		internal static readonly SimulationIndexSelector Instance = new SimulationIndexSelector();

		[DebuggerNonUserCode]
		internal SimulationIndexSelector() {
		}

		public override int Invoke(Simulation.DiffSimulation s) {
			// Projects a simulation to its index.
			return s.SimulationIndex;
		}
	}

	[Serializable]
	internal sealed class TimelineNodeSelection : FSharpFunc<TimelineNodePtr, ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>> {
		internal static readonly TimelineNodeSelection Instance = new TimelineNodeSelection();

		[DebuggerNonUserCode]
		internal TimelineNodeSelection() {
		}

		public override ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode> Invoke(TimelineNodePtr nodePtr) {
			// KeepOffsetFromEnd keeps the selected node at the same distance from the end of the
			// list after the list box is refilled.
			return new ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>(FSharpValueOption<int>.NewValueSome(nodePtr.NodeId), false, nodePtr.Slot, Controls.SuperListBoxSelectionOffsetMode.KeepOffsetFromEnd);
		}
	}

	[Serializable]
	internal sealed class ReanalysisUpdate : FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>>> {
		public Types.ApplicationContext appCtx;
		public Program.Model model;
		public Da.Arrows.Core.PartitionedDataset partitioned;
		public Da.Arrows.View.ArrowsAnalysisResults arrowsAnalysisResults;

		[DebuggerNonUserCode]
		internal ReanalysisUpdate(Types.ApplicationContext appCtx, Program.Model model, Da.Arrows.Core.PartitionedDataset partitioned, Da.Arrows.View.ArrowsAnalysisResults arrowsAnalysisResults) {
			this.appCtx = appCtx;
			this.model = model;
			this.partitioned = partitioned;
			this.arrowsAnalysisResults = arrowsAnalysisResults;
		}
	}

	[Serializable]
	internal sealed class ApplyReanalysisAfterSettingsUpdate : FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>>> {
		public Types.ApplicationContext appCtx;
		public Program.Model model;
		public Da.Arrows.Core.PartitionedDataset partitioned;
		public Da.Arrows.View.ArrowsAnalysisResults arrowsAnalysisResults;

		[DebuggerNonUserCode]
		internal ApplyReanalysisAfterSettingsUpdate(Types.ApplicationContext appCtx, Program.Model model, Da.Arrows.Core.PartitionedDataset partitioned, Da.Arrows.View.ArrowsAnalysisResults arrowsAnalysisResults) {
			this.appCtx = appCtx;
			this.model = model;
			this.partitioned = partitioned;
			this.arrowsAnalysisResults = arrowsAnalysisResults;
		}

		public override Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>> Invoke(Annotations.DatasetModel<Gantt.GanttViewState> dataset) {
			Annotations.SimulationSettings settings = dataset.SimulationSettings;
			// The edited analysis settings become the applied ones, while the edited copy is kept
			// so the settings panel still shows the same values.
			Annotations.SimulationSettings newSimulationSettings = new Annotations.SimulationSettings(settings.ProgressColorMode, settings.UndefinedProgressColorMode, settings.ProgressDateMode, settings.ShowArrows, dataset.SimulationSettings.EditedAnalysisSettings.ActivityProgressMode, dataset.SimulationSettings.EditedAnalysisSettings.TreatIrregularActualsAsProgress, dataset.SimulationSettings.EditedAnalysisSettings.UseSyntheticActuals, settings.EditedAnalysisSettings);
			FSharpValueOption<TimelineNodePtr> corrNode = Program.getCorrespondingNodeInNewTimeline<Gantt.GanttViewState>(dataset, partitioned);
			// Takes the first period root without a length check, so the new timeline must hold at
			// least one period root or this throws.
			TimelineNode periodRoot = partitioned.Timeline.periodRoots.rawArrayUnsafe[0];
			Annotations.TimelineState state = dataset.TimelineState;
			// The selected event is reset to the start instant of the first period root, and the
			// timeline node selection mode goes back to its default.
			Annotations.TimelineState newTimelineState = new Annotations.TimelineState(FSharpValueOption<TimelineNodePtr>.ValueNone, TimelineModule.convertToEventPtr(new TimelineNodePtr(partitioned.Timeline, periodRoot.Id, TimelineModule.getStartInstant(periodRoot))), state.SelectedNodes, state.CollapsedNodes, state.CollapsingNodes, Annotations.TimelineNodeDetailsModule.defaultTimelineNodeSelectionMode);
			// Prefers the node that corresponds to the previous selection; when none is found the
			// Gantt view is positioned at the start of the first period root instead.
			TimelineNodePtr rootPtr = corrNode.IsNone ? new TimelineNodePtr(partitioned.Timeline, periodRoot.Id, TimelineModule.getStartInstant(periodRoot)) : corrNode.Value;
			Gantt.GanttViewState newGanttVM = Gantt.updateViewStateAfterReanalysis(model.AppSettings, partitioned, FSharpValueOption<TimelineEventPtr>.NewValueSome(TimelineModule.convertToEventPtr(rootPtr)), dataset.GanttViewState);
			Annotations.NetworkViewState network = dataset.NetworkViewState;
			// A fresh Guid replaces the second annotation state field, so anything keyed on it
			// treats the network view as changed; the other network settings are carried over.
			Annotations.NetworkViewState newNetworkViewState = new Annotations.NetworkViewState(network.ShowMode, network.ColorsMode, network.LabelsMode, new Annotations.AnnotationState(network.AnnotationState.SelectedAnnotationId, Guid.NewGuid(), network.AnnotationState.CreatedAnnotationIds, network.AnnotationState.EditedAnnotationIds, network.AnnotationState.FocusedAnnotationIds), network.ExportMode, network.NetworkExportSelectionOffsetScrollPos, network.TextExportSelectionOffsetScrollPos);
			Da.Report.ActivityHistograms.ActivityHistogramsView activityHistogramsView = Da.Report.ActivityHistograms.createView(model.ActivityHistogramsCtrl, model.ActivityHistogramsSelection, partitioned, dataset.ScheduleCache);
			// Histograms are created for the new partitioning and then moved to the period the
			// report was showing, so both views stay on the same period.
			Da.Report.ActivityHistograms.ActivityHistogramsView activityHistogramsViewWithTimelineInfo = Da.Report.ActivityHistograms.setPeriod(activityHistogramsView, dataset.ReportViewState.CurrentPeriod);
			// The snapshot count comes from the histogram view built just above, which is why the
			// histograms are built before the report.
			Da.Report.Core.ReportData newReport = Da.Report.Core.compileReport(appCtx.DatabaseMetadata, dataset.ScheduleCache, dataset.DatasetID, dataset.ScheduleEndMilestoneIds, activityHistogramsViewWithTimelineInfo.SnapshotCount, FSharpValueOption<Da.Report.Core.ReportDataVM>.NewValueSome(dataset.ReportViewState.ViewModel), partitioned);
			// Report data is recompiled, but the move id, report mode, activity filter and export
			// mode set by the user are kept, and the previous current period is applied again.
			Da.Report.Core.ReportData newReport2 = new Da.Report.Core.ReportData(newReport.SnapshotComparison, newReport.KnownIssues, dataset.ReportViewState.MoveId, dataset.ReportViewState.ReportMode, dataset.ReportViewState.ActivityFilter, dataset.ReportViewState.ExportMode, newReport.ViewModel, newReport.ActivityList, newReport.CurrentPeriod, newReport.ActivityListScrollOffset).SetCurrentPeriod(dataset.ReportViewState.CurrentPeriod);
			// Builds one lazy arrowset id per analysed period, in period order, because the index
			// passed to the factory also selects the matching cycle boundary.
			Da.Arrows.View.ArrowsAnalysisViewState analysisViewState = Da.Arrows.View.initReportForNewDataset(appCtx.DatabaseMetadata, dataset.ScheduleCache, model.GanttCtrl, model.ArrowsGridCtrl, newGanttVM.ShadingProfiles, partitioned.Simulated, dataset.DatasetID, new TypedIndexArray<Da.Arrows.View.LazyArrowsetId>(SeqModule.ToArray<Da.Arrows.View.LazyArrowsetId>(SeqModule.MapIndexed<Da.Arrows.View.ArrowsAnalysisPeriodResults, Da.Arrows.View.LazyArrowsetId>(new LazyArrowsetIdFactory(appCtx, partitioned, dataset, dataset.Dataset.BaseDate), arrowsAnalysisResults.PeriodResults.rawArrayUnsafe))), arrowsAnalysisResults);
			Annotations.DatasetModel<Gantt.GanttViewState> newDataset = new Annotations.DatasetModel<Gantt.GanttViewState>(dataset.DatasetID, dataset.ScheduleEndMilestoneIds, newSimulationSettings, dataset.Dataset, partitioned, newTimelineState, dataset.ScheduleCache, activityHistogramsViewWithTimelineInfo, newReport2, analysisViewState, newNetworkViewState, newGanttVM, dataset.ReportSelection, dataset.ReportHistograms);
			// Clears the focused annotation set on the old network state, after its collection
			// reference was copied into the new state above, so both states see the cleared set.
			dataset.NetworkViewState.AnnotationState.FocusedAnnotationIds.Clear();
			// Collapsed nodes are read from the timeline before reanalysis so that matching nodes
			// in the new timeline start collapsed too.
			var collapsedNodes = TimelineModule.getCollapsedNodes(dataset.Partitioned.Timeline);
			// The scroll offset is stored before the list box is cleared and refilled, so the
			// reselection sent below can keep the view at the same place.
			model.TimelineSelectedNode.StoreCurrentSelectionOffset();
			model.TimelineSelectedNode.Clear();
			// Refills the timeline list box from the new timeline; this has to happen before
			// SelectTimelineNode is handled, or the selected node id would not be present in the
			// list.
			TimelineModule.addToListBox(model.TimelineSelectedNode, TimelineModule.IsCollapsedChoice.NewNodesInSetsAreCollapsed(collapsedNodes), newTimelineState.CollapsingNodes, partitioned.Timeline);
			// When no corresponding node was found, tsn is ValueNone and the SelectTimelineNode
			// message is still sent with it.
			FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>> tsn = ValueOption.Map<TimelineNodePtr, ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>>(TimelineNodeSelectionAfterReanalysis.Instance, corrNode);
			// The arrows control is switched to the report's current period, in snapshot mode only
			// when the report is showing the snapshot section.
			analysisViewState.ArrowsCtrl.SwitchToPeriod(newReport2.CurrentPeriod, newReport2.ReportMode == Da.Shared.ReportSection.Snapshot);
			// Closes the progress modal and installs the rebuilt dataset; every other model field
			// is carried over unchanged.
			Program.Model model2 = new Program.Model(model.IsSettingsChanged, model.IsNonDaAssociatedChanged, model.IsProcessing, Program.ModalDisplay.NoModal, FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>>.NewValueSome(newDataset), model.ArrowsGridCtrl, model.AppSettings, model.TimelineZoom, model.TimelineSelectedNodes, model.CollapsedNodes, model.CollapsingNodes, model.MsProjectProcessingError, model.LastMsProjectProcessingInfo, model.TimelineSelectedNode, model.FrameTime, model.GanttCtrl, model.ActivityHistogramsCtrl, model.ActivityHistogramsSelection, model.ArrowsCtrl, model.NetworkCtrl, model.ReportCtrl, model.TimelineNodeDetailsCtrl, model.SettingsCtrl, model.ProcessingProgress, model.AnnotationsCtrl);
			// Node selection is issued as a follow-up message, not applied here, so it runs
			// against the model that already holds the new dataset.
			return new Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>>(model2, Cmd.OfFunc.result<Program.Msg>(Program.Msg.NewSelectTimelineNode(tsn)));
		}
	}

	[Serializable]
	internal sealed class LazyArrowsetIdFactory : OptimizedClosures.FSharpFunc<int, Da.Arrows.View.ArrowsAnalysisPeriodResults, Da.Arrows.View.LazyArrowsetId> {
		public Types.ApplicationContext appCtx;
		public Da.Arrows.Core.PartitionedDataset partitioned;
		public Annotations.DatasetModel<Gantt.GanttViewState> dataset;
		public DateTime baseDate;

		[DebuggerNonUserCode]
		internal LazyArrowsetIdFactory(Types.ApplicationContext appCtx, Da.Arrows.Core.PartitionedDataset partitioned, Annotations.DatasetModel<Gantt.GanttViewState> dataset, DateTime baseDate) {
			this.appCtx = appCtx;
			this.partitioned = partitioned;
			this.dataset = dataset;
			this.baseDate = baseDate;
		}

		public override Da.Arrows.View.LazyArrowsetId Invoke(int idx, Da.Arrows.View.ArrowsAnalysisPeriodResults results) {
			// Period boundaries are stored as minute offsets from the dataset base date, so an
			// index of 1440 gives the day after the base date.
			DateTime periodStart = this.baseDate.AddMinutes((double)this.partitioned.Diffs.CycleBoundaries.rawArrayUnsafe[idx].PeriodStartIndex.Index);
			DateTime periodEnd = this.baseDate.AddMinutes((double)this.partitioned.Diffs.CycleBoundaries.rawArrayUnsafe[idx].PeriodEndIndex.Index);
			// The arrowset is encoded against the period root indices; the same indices are passed
			// to the id so a stored arrowset can be matched.
			byte[] encoded = Da.Arrows.Core.encodeArrowset<Drarotro.Scheduling.Calendars.ProcessedCalendar>(this.partitioned.Simulation.PeriodRootIndices, results.Arrowset);
			Da.Arrows.View.LazyArrowsetId arrowsetId = new Da.Arrows.View.LazyArrowsetId(this.appCtx.DatabaseMetadata, this.dataset.DatasetID, this.partitioned.Simulation.PeriodRootIndices, periodStart, periodEnd, results.Arrowset, encoded);
			// An arrowset already stored for this dataset and period is loaded at creation time,
			// so its saved state is available when the arrows view opens.
			arrowsetId.LoadIfExists();
			return arrowsetId;
		}
	}

	[Serializable]
	internal sealed class TimelineNodeSelectionAfterReanalysis : FSharpFunc<TimelineNodePtr, ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>> {
		internal static readonly TimelineNodeSelectionAfterReanalysis Instance = new TimelineNodeSelectionAfterReanalysis();

		[DebuggerNonUserCode]
		internal TimelineNodeSelectionAfterReanalysis() {
		}

		public override ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode> Invoke(TimelineNodePtr nodePtr) {
			return new ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>(FSharpValueOption<int>.NewValueSome(nodePtr.NodeId), false, nodePtr.Slot, Controls.SuperListBoxSelectionOffsetMode.KeepOffsetFromEnd);
		}
	}

	[Serializable]
	internal sealed class SelectTimelineNodeUpdate : FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>>> {
		public Program.Model model;
		public int nodeId;
		public Da.Shared.NodeClickType clickType;

		[DebuggerNonUserCode]
		internal SelectTimelineNodeUpdate(Program.Model model, int nodeId, Da.Shared.NodeClickType clickType) {
			this.model = model;
			this.nodeId = nodeId;
			this.clickType = clickType;
		}
	}

	[Serializable]
	internal sealed partial class AnnotationPagesUpdate : FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>>> {
		public Program.Model model;
		public Da.Shared.AnnotationPage[] annotationPages;

		[DebuggerNonUserCode]
		internal AnnotationPagesUpdate(Program.Model model, Da.Shared.AnnotationPage[] annotationPages) {
			this.model = model;
			this.annotationPages = annotationPages;
		}
	}
}
}
